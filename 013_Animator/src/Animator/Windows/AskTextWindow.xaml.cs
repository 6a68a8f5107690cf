using System.Windows;
using System.Windows.Controls;
using A5Model.Classes;

namespace Animator.Windows
{
    /// <summary>
    ///     Signals ability to modify setting texts.
    /// </summary>
    public partial class AskTextWindow
    {
        /// <summary>
        ///     What to display as a message,
        ///     and what to show as part of a suggested value, and
        ///     starts an instance of AskTextWindow.
        /// </summary>
        /// <param name = "title">Title of the window.</param>
        /// <param name="oldValue"></param>
        /// <param name = "message">Message describing the purpose of window.</param>
        public AskTextWindow(string title, string message, string oldValue)
        {
            // Text is assigned after InitializeComponent so the named controls exist. If this
            // changes the box's text, TextChanged runs and sets the OK button's state from
            // oldValue.
            InitializeComponent();

            textBlockMessage.Text = message;
            textBoxValue.Text = oldValue;
            Title = title;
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

        /// <summary>
        ///     New text according to what the user has typed in.
        /// </summary>
        public string NewValue
        {
            // Reads the text box live, so the value is whatever the box holds when it is read, not
            // a copy taken when the dialog closed.
            get { return textBoxValue.Text; }
        }

        private void textBoxValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK is enabled only while the box holds at least one character, so OK cannot be
            // pressed with an empty value.
            buttonOk.IsEnabled = !string.IsNullOrEmpty(textBoxValue.Text);
        }
    }
}
