/*
 * Shows a window for entering a license code, with its data held by an EnterLicenseCodeViewModel
 * stored as the DataContext.
 */
using Animator.Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Animator.Windows
{
    /// <summary>
    /// Interaction logic for EnterLicenseCode.xaml
    /// </summary>
    public partial class EnterLicenseCode : Window
    {
        public EnterLicenseCode()
        {
            InitializeComponent();
        }

        public EnterLicenseCodeViewModel ViewModel
        {
            // Reads through "as", so it returns null when DataContext holds any other type.
            get { return this.DataContext as EnterLicenseCodeViewModel; }
            set { this.DataContext = value; }
        }

        #region window chrome

        private void Expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        private void btOk_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
