using System.Windows.Controls;
using System.Windows.Input;
using AnimatorWizard.ViewModels;

namespace AnimatorWizard
{
    /// <summary>
    /// Step 1: a new project or an existing wizard file (ViewModel.ProjectSelection_New).
    /// </summary>
    public partial class ProjectSelection : UserControl
    {
        public ProjectSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Own DataContext: gridContent may still carry the template's.
        /// </summary>
        public MainWindowViewModel ViewModel
        {
            get { return DataContext as MainWindowViewModel; }
            set
            {
                DataContext = value;
                // only the first option is bound; the group unchecks the other one
                radioButtonEdit.IsChecked = value != null && value.ProjectSelection_New == false;
            }
        }

        private void radioButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null && ViewModel.NextCommand.CanExecute(null))
                ViewModel.NextCommand.Execute(null);
        }
    }
}
