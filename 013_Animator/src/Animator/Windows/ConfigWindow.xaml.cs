/*
 * Code-behind for the settings window, whose DataContext is a ConfigWindowViewModel exposed
 * through ViewModel. Three browse buttons let the user pick a file for Browser1, Browser2 or
 * Browser3. The confirm button closes with DialogResult true, and a mouse press on an Image inside
 * the expander closes with false. ViewModel must be set before the browse buttons are used, since
 * its getter returns null for any other DataContext.
 */
using Animator.Controls;
using Animator.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using System.Runtime;
using A5Model.Model;

namespace Animator.Windows
{
    public partial class ConfigWindow : Window
    {
        public ConfigWindowViewModel ViewModel
        {
            get { return this.DataContext as ConfigWindowViewModel; }
            set { this.DataContext = value; }
        }

        public ConfigWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens in the folder of the current path (the default folder for an empty or malformed
        /// path), and the stored path changes only when the user confirms a file.
        /// </summary>
        private void b1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog o = new OpenFileDialog();
            o.InitialDirectory = GetInitialDirectory(ViewModel.Browser1);
            if (o.ShowDialog(this) == true)
                ViewModel.Browser1 = o.FileName;
        }

        private void b2_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog o = new OpenFileDialog();
            o.InitialDirectory = GetInitialDirectory(ViewModel.Browser2);
            if (o.ShowDialog(this) == true)
                ViewModel.Browser2 = o.FileName;
        }

        private void b3_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog o = new OpenFileDialog();
            o.InitialDirectory = GetInitialDirectory(ViewModel.Browser3);
            if (o.ShowDialog(this) == true)
                ViewModel.Browser3 = o.FileName;
        }

        /// <summary>
        /// Path.GetDirectoryName returns null for null input and throws ArgumentException for paths
        /// it rejects. That case also yields null, which leaves the dialog on its default folder.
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
            this.DialogResult = true;
            Close();
        }

        private void Expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the element actually hit, so only presses on an Image close the
            // window. Other presses on the expander are ignored here.
            if (e.OriginalSource is Image)
            {
                this.DialogResult = false;
                Close();
            }
        }

        private void udGridSpacing_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            return;
        }
    }
}
