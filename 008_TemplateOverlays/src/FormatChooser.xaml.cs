/*
 * Code-behind for the format list control, which forwards a double-click on a format entry to
 * listeners through the FormatDoubleClicked event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using A5Model.Model;


namespace TemplateOverlays
{
    /// <summary>
    /// UserControl to choose the pixel size of a banner 
    /// </summary>
    public partial class FormatChooser : UserControl
    {
        public FormatChooser()
        {
            InitializeComponent();
            this.listBox.MouseDoubleClick += new MouseButtonEventHandler(listBox_MouseDoubleClick);
        }

        public event EventHandler FormatDoubleClicked;

        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Fires only when the click lands on a TextBlock bound to a Format, so double-clicks
            // on empty space or other parts of the list raise nothing.
            if (e.OriginalSource is TextBlock && ((TextBlock)e.OriginalSource).DataContext is Format)
            {
                if (FormatDoubleClicked != null) FormatDoubleClicked(this, new EventArgs());
            }
        }

    }
}
