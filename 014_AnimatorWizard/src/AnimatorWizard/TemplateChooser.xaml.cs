/*
 * Uses MainWindowViewModel as its data context. A double-click on the template list advances like
 * the Next button.
 */
using System.Windows.Controls;
using System.Windows.Input;
using AnimatorWizard.ViewModels;

namespace AnimatorWizard
{
    /// <summary>
    /// Step 2: the ITemplate_3 templates found beside the program (ViewModel.Templates).
    /// </summary>
    public partial class TemplateChooser : UserControl
    {
        public TemplateChooser()
        {
            InitializeComponent();
        }

        public MainWindowViewModel ViewModel
        {
            get { return DataContext as MainWindowViewModel; }
            set { DataContext = value; }
        }

        private void listBoxTemplates_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // CanExecute is checked first, so a double-click never advances past what the Next
            // button allows.
            if (ViewModel != null && ViewModel.NextCommand.CanExecute(null))
                ViewModel.NextCommand.Execute(null);
        }
    }
}
