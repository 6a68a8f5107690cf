/*
 * Window for editing a product presentation. It binds to a Presentation model and closes itself
 * when that model raises cancel, or raises OK while chrome is shown. The product list is managed
 * directly in code-behind. Product order lives in each product's SortNum, kept as a gap-free
 * sequence 1..Count: adding appends, moving swaps with a neighbour, and deleting renumbers. The
 * list view sorts by SortNum but does not re-sort on its own, so every change ends in RefreshSort,
 * which also updates the move and delete buttons.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using A5Model.Helper;
using Microsoft.Win32;

namespace TemplateProductPresentation
{
  /// <summary>
  /// Interaktionslogik für WizardWindow.xaml
  /// </summary>
  public partial class WizardWindow : A5Model.Fenster.BaseWindow
  {
    public WizardWindow()
    {
      InitializeComponent();
      // Die Liste zeigt die Produkte nach SortNum, Sortieren ändert nur die Nummern
      listBoxProducts.Items.SortDescriptions.Add(new SortDescription("SortNum", ListSortDirection.Ascending));
    }

    public Presentation ViewModel
    {
      get { return this.DataContext as Presentation; }
      set
      {
        this.DataContext = value;
        if (value != null)
        {
          // The window subscribes to each model it is given, so its result and closing follow that
          // model's commands.
          value.DoOk += value_DoOk;
          value.DoCancelEvent += value_DoCancel;
        }
      }
    }

    void value_DoCancel(object sender, EventArgs e)
    {
      // Result tells the caller of the window how it was left.
      this.Result = MessageBoxResult.Cancel;
      this.Close();
    }

    void value_DoOk(object sender, EventArgs e)
    {
      // Im Wizard (ohne Chrome) bleibt das Fenster offen
      if (ViewModel.ShowChrome)
      {
        this.Result = MessageBoxResult.OK;
        this.Close();
      }
    }

    private void btAddProducts_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new OpenFileDialog();
      dlg.Filter = Properties.Resources.FileFilterImg;
      dlg.Multiselect = true;
      if (dlg.ShowDialog() == true)
      {
        foreach (var item in dlg.FileNames)
        {
          var p = new Product();
          // SortNum beginnt bei 1, neue Produkte kommen ans Ende
          p.SortNum = ViewModel.Products.Count + 1;
          p.SourceFileName = item;
          // The pixel size is read from the original file. The thumbnail goes to a new temp file
          // named by a GUID plus the source's extension, so picking the same file twice never
          // overwrites a thumbnail.
          p.SourcePixelSize = ImageHelper.GetImagePixelSize(item);
          // Miniaturbild 100 x 75 wie beim Laden im DiskModel
          p.ThumbName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(item));
          ImageHelper.CreateResizedImage_KeepFileFormat(item, p.ThumbName, 100, 75, false);
          ViewModel.Products.Add(p);
        }
      }
    }

    private void btSortLeft_Click(object sender, RoutedEventArgs e)
    {
      MoveSelected(-1);
    }

    private void btSortRight_Click(object sender, RoutedEventArgs e)
    {
      MoveSelected(1);
    }

    /// <summary>
    /// Tauscht die SortNum mit dem Nachbarn, so bleibt die Folge 1..Count lückenlos
    /// </summary>
    private void MoveSelected(int step)
    {
      // Example: products 1, 2, 3 with 2 selected and step -1: product 1 becomes 2 and the
      // selected one becomes 1. At either end no neighbour has the target number, so nothing
      // changes.
      var prod = this.listBoxProducts.SelectedValue as Product;
      if (prod == null) return;
      var other = ViewModel.Products.FirstOrDefault(p => p.SortNum == prod.SortNum + step);
      if (other == null) return;

      other.SortNum = prod.SortNum;
      prod.SortNum += step;
      RefreshSort();
    }

    private void btDelProduct_Click(object sender, RoutedEventArgs e)
    {
      var prod = this.listBoxProducts.SelectedValue as Product;
      if (prod == null) return;
      ViewModel.Products.Remove(prod);
      // Neu durchnummerieren, damit keine Lücke bleibt
      var cnt = 1;
      // Ordering by the old numbers keeps the remaining products in their order; deleting number 2
      // of 1, 2, 3 turns 3 into 2.
      foreach (var item in ViewModel.Products.OrderBy(p => p.SortNum))
        item.SortNum = cnt++;
      RefreshSort();
    }

    private void RefreshSort()
    {
      // Die Ansicht sortiert bei geänderter SortNum nicht von selbst neu
      listBoxProducts.Items.SortDescriptions.Clear();
      listBoxProducts.Items.SortDescriptions.Add(new SortDescription("SortNum", ListSortDirection.Ascending));
      // Passes null arguments because the handler reads only the current selection; it
      // re-evaluates the buttons against the new numbers.
      listBoxProducts_SelectionChanged(null, null);
    }

    private void listBoxProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var prod = this.listBoxProducts.SelectedValue as Product;
      // Left is enabled above number 1 and right below Count, matching the neighbours MoveSelected
      // can find.
      this.btSortLeft.IsEnabled = prod != null && prod.SortNum > 1;
      this.btSortRight.IsEnabled = prod != null && prod.SortNum < ViewModel.Products.Count;
      this.btDelProduct.IsEnabled = prod != null;
    }
  }
}
