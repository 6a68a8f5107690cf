/*
 * Code-behind for a settings dialog bound to a ConfigWindowViewModel through DataContext. Three
 * browse buttons each open a file dialog starting in the folder of the current path and write the
 * chosen file back to the matching Browser property. The OK button closes with DialogResult true,
 * while a click on an image inside the expander closes with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Animator.Windows;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace AnimatorWizard
{
    /// <summary>
    /// Interaction Eingabe für ConfigWindow.xaml
    /// Config window dialog handling
    /// </summary>
    public partial class ConfigWindow
    {
        /// <summary>
        /// Returns null when DataContext is not a ConfigWindowViewModel.
        /// </summary>
        public ConfigWindowViewModel ViewModel
        {
            get { return DataContext as ConfigWindowViewModel; }
            set { DataContext = value; }
        }

        public ConfigWindow()
        {
            InitializeComponent();
        }
       
        private void b1_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            // A null, empty or malformed path gives a null InitialDirectory, so the dialog opens at
            // its default folder.
            dialog.InitialDirectory = GetInitialDirectory(ViewModel.Browser1);
            var result = dialog.ShowDialog(this);
            // ShowDialog returns a nullable bool; only true, meaning a file was chosen, updates
            // the property, so cancelling keeps the old path.
            if (result == true)
                ViewModel.Browser1 = dialog.FileName;
        }
        private void b2_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.InitialDirectory = GetInitialDirectory(ViewModel.Browser2);
            var result = dialog.ShowDialog(this);
            if (result == true)
                ViewModel.Browser2 = dialog.FileName;
        }
        private void b3_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.InitialDirectory = GetInitialDirectory(ViewModel.Browser3);
            var result = dialog.ShowDialog(this);
            if (result == true)
                ViewModel.Browser3 = dialog.FileName;
        }

        /// <summary>
        /// Returns the folder part of the path; for C:\Tools\b.exe the result is C:\Tools.
        /// </summary>
        private static string GetInitialDirectory(string path)
        {
            try
            {
                return Path.GetDirectoryName(path);
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // True tells the caller of ShowDialog that the edits were accepted.
            DialogResult = true;
            this.Close();
        }

        private void Expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose original source is an Image cancel; clicks elsewhere on the
            // expander leave the window open.
            if(e.OriginalSource is Image)
            {
                DialogResult = false;
                this.Close();
            }
        }

        private void udGridSpacing_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }
    }
}
