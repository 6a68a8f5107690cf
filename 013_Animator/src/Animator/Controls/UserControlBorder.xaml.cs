using System.Windows.Controls;

namespace Animator.Controls
{
    /// <summary>
    /// Interaction logic for UserControlBorder.xaml
    /// </summary>
    public partial class UserControlBorder : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; this control has no code-behind logic.
        /// </summary>
        public UserControlBorder()
        {
            InitializeComponent();
        }
    }
}
