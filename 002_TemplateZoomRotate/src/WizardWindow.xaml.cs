/*
 * Window for a two-page slideshow wizard whose behaviour lives in a WizardWindowViewModel, set as
 * DataContext through ViewModel. Assigning ViewModel hooks the model's DoOk and DoCancelEvent,
 * which set Result and close the window. A double click in the format chooser runs the model's
 * step to the slides page. Color pickers report their opening, so a later click in the window can
 * close the open one.
 */
using System;
using System.Windows;
using System.Windows.Input;
using A5Model.Fenster;

namespace TemplateZoomRotate
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : BaseWindow
    {
        /// <summary>
        /// The picker that last raised PickerOpened; it stays set after it closes, so the click
        /// handler checks IsOpen before closing it.
        /// </summary>
        Xceed.Wpf.Toolkit.ColorPicker lastOpenedColorPicker = null;

        public WizardWindow()
        {
            InitializeComponent();
            formatChooser.FormatDoubleClicked += formatChooser_FormatDoubleClicked;
        }

        void formatChooser_FormatDoubleClicked(object sender, EventArgs e)
        {
            this.ViewModel.GotoNext_FromFormat.Execute(null);
        }

        public WizardWindowViewModel ViewModel
        {
            get { return this.DataContext as WizardWindowViewModel; }
            set
            {
                this.DataContext = value;
                if (value != null)
                {
                    // Handlers are added on each assignment of a non-null model; assigning null
                    // only clears the DataContext.
                    value.DoOk += value_DoOk;
                    value.DoCancelEvent += value_DoCancel;
                }
            }
        }

        void value_DoCancel(object sender, EventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        void value_DoOk(object sender, EventArgs e)
        {
            // In wizard mode the template reports the finish to the host instead.
            if (this.ViewModel.ShowChrome)
            {
                this.Result = MessageBoxResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Any click inside the window closes the last opened color picker.
        /// </summary>
        private void wizardWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WizardWindow window = Animator.Classes.WpfHelper.TryFindParent<WizardWindow>(e.OriginalSource as DependencyObject);
            if (window != null && lastOpenedColorPicker != null && lastOpenedColorPicker.IsOpen)
                lastOpenedColorPicker.IsOpen = false;
        }

        void ColorPicker_PickerOpened(object sender, EventArgs e)
        {
            this.lastOpenedColorPicker = sender as Xceed.Wpf.Toolkit.ColorPicker;
        }
    }
}
