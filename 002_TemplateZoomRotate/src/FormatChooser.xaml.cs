/*
 * Raises FormatDoubleClicked when a listed format's text is double-clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TemplateZoomRotate
{
    /// <summary>
    /// Interaction logic for FormatChooser.xaml
    /// </summary>
    public partial class FormatChooser : UserControl
    {
        public event EventHandler FormatDoubleClicked;

        public FormatChooser()
        {
            InitializeComponent();
            this.listBox.MouseDoubleClick += new MouseButtonEventHandler(listBox_MouseDoubleClick);
        }

        void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Fires only when the click hit the text of an item bound to a Format, so
            // double-clicks on empty list space are ignored. The event carries no Format, so
            // handlers must read the selection elsewhere.
            if (e.OriginalSource is TextBlock && ((TextBlock)e.OriginalSource).DataContext is Format)

            {
                if (this.FormatDoubleClicked != null) this.FormatDoubleClicked(this, new EventArgs());
            }
        }
    }
}
