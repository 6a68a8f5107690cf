/*
 * Hosts the format list and raises FormatDoubleClicked when the user double-clicks a list entry
 * bound to a Format.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace TemplateFloatingImage
{
    /// <summary>
    /// Interaction logic for FormatChooser.xaml
    /// </summary>
    public partial class FormatChooser : UserControl
    {

        // Events
        public event EventHandler FormatDoubleClicked;

        public FormatChooser()
        {
            InitializeComponent();
            listBox.MouseDoubleClick += new MouseButtonEventHandler(listBox_MouseDoubleClick);
        }


        void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Only a double click that lands on a TextBlock whose DataContext is a Format raises
            // the event; clicks on other parts of an item are ignored, and handlers receive no
            // Format.
            if (e.OriginalSource is TextBlock)
                if (((TextBlock)e.OriginalSource).DataContext is Format)
                {
                    if (FormatDoubleClicked != null)
                        FormatDoubleClicked(this, new EventArgs());
                }
        }
    }
}
