using System.Windows;

namespace A5Model.Fenster
{
    /// <summary>
    /// Base of the program's dialogs: keeps the button the user closed the dialog with.
    /// </summary>
    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            this.Result = MessageBoxResult.None;
        }

        public MessageBoxResult Result { get; set; }

        /// <summary> Shows the window modal, centred on its owner. </summary>
        public bool? ShowDialogAsChild(Window owner)
        {
            this.Owner = owner;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return this.ShowDialog();
        }
    }
}
