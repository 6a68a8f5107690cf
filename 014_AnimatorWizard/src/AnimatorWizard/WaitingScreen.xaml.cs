using System.Windows.Controls;
using AnimatorWizard.ViewModels;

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

        public MainWindowViewModel ViewModel
        {
            get { return DataContext as MainWindowViewModel; }
            set { DataContext = value; }
        }
    }
}
