using System.Windows.Controls;

namespace Animator.Controls
{
    /// <summary>
    /// YouTube element panel; its DataContext is the EYoutube element, whose video URL it shows (the video is chosen when the element is added).
    /// </summary>
    public partial class UserControlYoutube : UserControl
    {
        public UserControlYoutube()
        {
            InitializeComponent();
        }
    }
}
