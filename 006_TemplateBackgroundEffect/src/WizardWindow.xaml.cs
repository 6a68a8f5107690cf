/*
 * Code-behind for a wizard dialog that closes itself and sets Result when its view model raises OK
 * or cancel, and turns a double-click in the format chooser into the view model's next-step
 * command. It also remembers the last color picker that opened, so a left-button press inside the
 * window can close it.
 */
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Animator.Model;
using Animator.Classes;
using System.Windows.Input;

namespace TemplateBackgroundEffect
{
  /// <summary>
  /// Interaction logic for WizardWindow.xaml
  /// </summary>
  public partial class WizardWindow : A5Model.Fenster.BaseWindow
  {
    public WizardWindow()
    {
      InitializeComponent();
      formatChooser.FormatDoubleClicked += formatChooser_FormatDoubleClicked;
    }

    void formatChooser_FormatDoubleClicked(object sender, EventArgs e)
    {
      // Double click on item goes to 'Next'
      this.ViewModel.GotoNext_FromFormat.Execute(null);
    }

    public WizardWindowViewModel ViewModel
    {
      get { return this.DataContext as WizardWindowViewModel; }
      set
      {
        // Handlers are attached only when a non-null model is assigned, so ViewModel must be set
        // before OK or cancel can close the window.
        this.DataContext = value;
        if (value != null)
        {
          value.DoOk += value_DoOk;
          value.DoCancelEvent += value_DoCancel;
        }
      }
    }

    void value_DoCancel(object sender, EventArgs e)
    {
      Result = MessageBoxResult.Cancel;
      this.Close();
    }

    void value_DoOk(object sender, EventArgs e)
    {
      // OK closes the window only when ShowChrome is true; otherwise the event is ignored and the
      // window stays open.
      if (ViewModel.ShowChrome)
      {
        Result = MessageBoxResult.OK;
        this.Close();
      }
    }

    private Xceed.Wpf.Toolkit.ColorPicker lastOpenedColorPicker = null;

    private void ColorPicker_PickerClosed(object sender, EventArgs e)
    {
    }

    private void wizardWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // This preview handler runs before child controls handle the press.
      WizardWindow window = WpfHelper.TryFindParent<WizardWindow>((DependencyObject)e.OriginalSource);
      if (window != null)
      {
        if (lastOpenedColorPicker != null && lastOpenedColorPicker.IsOpen)
          lastOpenedColorPicker.IsOpen = false;
      }
    }

    private void ColorPicker_PickerOpened(object sender, EventArgs e)
    {
      // Stays null if the sender is not a ColorPicker.
      lastOpenedColorPicker = sender as Xceed.Wpf.Toolkit.ColorPicker;
    }
  }
}
