using System.Windows.Controls;

namespace AnimatorWizard
{
    /// <summary>
    /// Shown while the template builds the scenes.
    /// </summary>
    public partial class WaitingScreen : UserControl
    {
        public WaitingScreen()
        {
            InitializeComponent();
        }
    }
}
