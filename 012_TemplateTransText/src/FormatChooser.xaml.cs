/*
 * Code-behind of the format list; raises FormatDoubleClicked when a listed format is
 * double-clicked.
 */
using System.Windows.Controls;

namespace TemplateTransText
{
  public partial class FormatChooser : UserControl
  {
    public FormatChooser()
    {
      InitializeComponent();
      listBox.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(listBox_MouseDoubleClick);
    }

    public event System.EventHandler FormatDoubleClicked;

    private void listBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Fires only when the clicked element is a TextBlock bound to a Format, not for clicks
      // elsewhere in the list.
      if (e.OriginalSource is TextBlock && ((TextBlock)e.OriginalSource).DataContext is Format)
      {
        if(FormatDoubleClicked != null)
          FormatDoubleClicked(this, new System.EventArgs());
      }
    }
  }
}
