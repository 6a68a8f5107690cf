using System.Windows.Controls;
using System.Windows.Data;
using Animator.Model;

namespace Animator.Controls
{
    /// <summary>
    /// YouTube element panel; its DataContext is the EYoutube element. The address typed in gives
    /// the element its video id. In standalone mode (the video source dialog) every keystroke is
    /// taken at once, so the dialog can enable its OK button.
    /// </summary>
    public partial class UserControlYoutube : UserControl
    {
        private bool isStandalone;

        public UserControlYoutube()
        {
            InitializeComponent();
        }

        public void SetInStandaloneMode()
        {
            isStandalone = true;
        }

        private void textBoxVideoUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            EYoutube youtube = DataContext as EYoutube;
            if (youtube == null || !isStandalone)
                return;
            BindingExpression binding = textBoxVideoUrl.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
                binding.UpdateSource();
            youtube.VideoId = A5Model.Classes.YoutubeAPI.GetVideoIdFromURL(textBoxVideoUrl.Text);
        }
    }
}
