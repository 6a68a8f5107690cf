using System.Windows;
using A5Model.Classes;

namespace Animator.Windows
{
    /// <summary>
    ///     The area used to display information to the user of
    ///     web animator about an ongoing state, according to some action that
    ///     has been made within the scope of the program.
    /// </summary>
    public partial class MessageWindow
    {
        /// <summary>
        ///     Sets up the buttons to show, the title and the message of the window.
        /// </summary>
        /// <param name = "showYes">If set to <c>true</c> show yes.</param>
        /// <param name = "showNo">If set to <c>true</c> show no.</param>
        /// <param name = "showOk">If set to <c>true</c> show ok.</param>
        /// <param name = "showCancel">If set to <c>true</c> show cancel.</param>
        /// <param name = "title">The title.</param>
        /// <param name="message"></param>
        public MessageWindow(bool showYes, bool showNo, bool showOk, bool showCancel, string title, string message)
        {
            InitializeComponent();

            // Any combination of buttons may be shown. Collapsed buttons take no space, so the
            // visible ones stay packed against the right edge.
            buttonYes.Visibility = showYes ? Visibility.Visible : Visibility.Collapsed;
            buttonNo.Visibility = showNo ? Visibility.Visible : Visibility.Collapsed;
            buttonOk.Visibility = showOk ? Visibility.Visible : Visibility.Collapsed;
            buttonCancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
            textBlockMessage.Text = message;
            Title = title;
        }

        /// <summary>
        /// Each handler closes the window and sets Result to the matching MessageBoxResult. The
        /// caller reads Result after the dialog returns.
        /// </summary>
        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Result = MessageBoxResult.Yes;
        }

        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Result = MessageBoxResult.No;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Result = MessageBoxResult.OK;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Result = MessageBoxResult.Cancel;
        }
    }
}
