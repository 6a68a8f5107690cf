/*
 * Window code-behind that closes the window when its view model asks to, and runs the next-page
 * command when a format is double-clicked. It also remembers the last color picker that opened, so
 * that a left click inside the window can close it.
 */
using System;
using A5Model.Fenster;
using System.Windows;
using A5Model.ViewModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace TemplatePreviewSlider
{
    public partial class WizardWindow : BaseWindow
    {
        public WizardWindow()
        {
            InitializeComponent();
            formatChooser.FormatDoubleClicked+=new System.EventHandler(formatChooser_FormatDoubleClicked);
        }

        private void formatChooser_FormatDoubleClicked(object sender, System.EventArgs e)
        {
            ViewModel.GotoNext_FromFormat.Execute(null);      
        }



        public WizardWindowViewModel ViewModel
        {
            get
            {
                // Returns null when the DataContext is not a WizardWindowViewModel, so the
                // handlers below need ViewModel to have been set.
                return this.DataContext as WizardWindowViewModel;
            }
            set
            {
                this.DataContext = value;
                if (value != null)
                {
                    value.DoOk += new EventHandler(value_DoOk);
                    value.DoCancelEvent += new EventHandler(value_DoCancel);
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
            // An OK request closes the window only while ShowChrome is true; otherwise the window
            // stays open and Result is not set here.
            if (ViewModel.ShowChrome)
            {
                this.Result = MessageBoxResult.OK;
                this.Close();
            }
        }
        ColorPicker lastOpenedColorPicker = null;

        private void ColorPicker_PickerClosed(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// PreviewMouseLeftButtonDown tunnels from the window down to the clicked element, so this
        /// runs before the element handles the click. The open picker is closed only when the click
        /// source has a WizardWindow ancestor.
        /// </summary>
        private void wizardWindow_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            var window = Animator.Classes.WpfHelper.TryFindParent<WizardWindow>(e.OriginalSource as System.Windows.DependencyObject);
            if (window != null)
            {
                if (lastOpenedColorPicker != null && lastOpenedColorPicker.IsOpen)
                    lastOpenedColorPicker.IsOpen = false;
            }

        }

        private void ColorPicker_PickerOpened(object sender, System.EventArgs e)
        {
            lastOpenedColorPicker = sender as ColorPicker; 
        }



    }
}
