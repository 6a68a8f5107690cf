/*
 * Code-behind for the wizard dialog. A format double-click advances the wizard past the format
 * step. The view model's OK and cancel events set Result and close the window. Any left click
 * inside the window closes the colour picker that was opened last.
 */
namespace TemplateMovingBackground
{
    using A5Model.Fenster;
    using A5Model.Model;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using Animator.Classes;
    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// Interaktionslogik für WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : BaseWindow
    {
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

        /// <summary>
        /// Each set hooks the new view model's OK and cancel events. Handlers are never removed
        /// from an earlier view model.
        /// </summary>
        public WizardWindowViewModel ViewModel
        {
            get
            {
                return this.DataContext as WizardWindowViewModel;
            }
            set
            {
                this.DataContext = value;                
                if (value != null)
                {
                    value.DoOk += value_DoOk;
                    value.DoCancelEvent += value_DoCancel;
                }
            }
        }

        /// <summary>
        /// Cancel always closes the window, in wizard mode as well.
        /// </summary>
        void value_DoCancel(object sender, EventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        void value_DoOk(object sender, EventArgs e)
        {
            // With chrome hidden in wizard mode, OK leaves the window open and Result unchanged.
            if (this.ViewModel.ShowChrome)
            {
                this.Result = MessageBoxResult.OK;
                this.Close();
            }
        }

        void ColorPicker_PickerClosed(object sender, EventArgs e)
        {
            
        }       

        /// <summary>
        /// As a preview event, this runs before the clicked control handles the press. A picker
        /// still open from an earlier click gets closed.
        /// </summary>
        private void wizardWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WizardWindow window = Animator.Classes.WpfHelper.TryFindParent<WizardWindow>(e.OriginalSource as DependencyObject);
            if (window != null)
            {                
                if (lastOpenedColorPicker != null && lastOpenedColorPicker.IsOpen)
                    lastOpenedColorPicker.IsOpen = false;
            }
        }

        void ColorPicker_PickerOpened(object sender, EventArgs e)
        {
            // Null when the sender is not a ColorPicker.
            this.lastOpenedColorPicker = sender as Xceed.Wpf.Toolkit.ColorPicker;
        }
    }
}
