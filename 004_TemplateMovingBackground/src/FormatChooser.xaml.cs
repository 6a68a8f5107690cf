using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TemplateMovingBackground
{
    /// <summary>
    /// Interaktionslogik für FormatChooser.xaml
    /// </summary>
    public partial class FormatChooser : UserControl
    {
        public FormatChooser()
        {
            InitializeComponent();
            listBox.MouseDoubleClick += new MouseButtonEventHandler(listBox_MouseDoubleClick);
        }

        public event EventHandler FormatDoubleClicked;

        /// <summary>
        /// Fires only when the double-click lands on an item's text (a TextBlock bound to a
        /// Format), not on empty list space or the scrollbar.
        /// </summary>
        void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock)
            {
                if ((e.OriginalSource as TextBlock).DataContext is Format)
                {
                    if (FormatDoubleClicked != null)
                        FormatDoubleClicked(this, new EventArgs());
                }
            }
        }
    }
}
