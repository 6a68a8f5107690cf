/*
 * Code-behind for a wizard window that forwards user actions to its view model and closes itself
 * when the view model asks. The ViewModel setter turns the view model's OK and cancel events into
 * a dialog result and a close. A double-click in the format chooser runs the next-step command. A
 * colour picker that reports opening is remembered, so a later left click inside this window
 * closes it. Overlay image buttons select their overlay on mouse-down, then ask the view model to
 * change its image on click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Animator.Classes;
using Xceed.Wpf.Toolkit;

namespace TemplateOverlays
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : A5Model.Fenster.BaseWindow
    {
        public WizardWindowViewModel ViewModel
        {
            // Returns null when DataContext holds anything other than a WizardWindowViewModel.
            get { return DataContext as WizardWindowViewModel; }
            set
            {
                DataContext = value;
                var vm = value;
                if (vm != null)
                {
                    vm.DoOk += (object sender, EventArgs e) =>
                        {
                            // ShowChrome is read through the getter at event time, so it comes
                            // from the current DataContext, not the captured vm; when it is false
                            // the OK request is ignored.
                            if (ViewModel.ShowChrome)
                            {
                                Result = MessageBoxResult.OK;
                                Close();
                            }
                        };
                    vm.DoCancelEvent += (object sender, EventArgs e) =>
                        {
                            Result = MessageBoxResult.Cancel;
                            Close();
                        };
                }
            }
        }

        public WizardWindow()
        {
            InitializeComponent();

            formatChooser.FormatDoubleClicked += formatChooser_FormatDoubleClicked;
        }

        private void formatChooser_FormatDoubleClicked(object sender, EventArgs e)
        {
            ViewModel.GotoNext_FromFormat.Execute(null);
        }

        private void ColorPicker_PickerClosed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Holds the most recently opened picker; PickerOpened replaces it and nothing resets it to
        /// null.
        /// </summary>
        Xceed.Wpf.Toolkit.ColorPicker lastOpenedColorPicker = null;

        private void wizardWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click whose original source has no WizardWindow ancestor leaves the open picker as
            // it is.
            WizardWindow parentWindow = WpfHelper.TryFindParent<WizardWindow>(e.OriginalSource as DependencyObject); //z.B. in DEsigner Parent auf null
            if (parentWindow != null)
            {
                if (lastOpenedColorPicker != null && lastOpenedColorPicker.IsOpen)
                    lastOpenedColorPicker.IsOpen = false;
            }
        }


        private void ColorPicker_PickerOpened(object sender, EventArgs e)
        {
            lastOpenedColorPicker = sender as Xceed.Wpf.Toolkit.ColorPicker;
        }

        /// <summary>
        /// Preview mouse-down fires before Click, so the overlay is already selected when
        /// btChooseOverlayImage_Click changes the image.
        /// </summary>
        private void btChooseOverlayImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
                return;

            Overlay overlay = btn.DataContext as Overlay;
            if (overlay == null)
                return;

            ViewModel.SlideShow.SelectedSlide.SelectedOverlay = overlay;
            overlay.IsSelected = true;
        }

        private void btChooseOverlayImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null && ViewModel.CanChangeOverlayImage())
                    ViewModel.DoChangeOverlayImage();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failed image change leaves the
                // window open.
                Logger.LogError(ex, false, "");
            }
        }


    }
}
