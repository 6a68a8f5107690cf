/*
 * Edits a background's fill style, colours, gradient angle and image, and reports user edits
 * through events while staying silent during updates from code. SetValues sets isLoading around
 * filling the controls, so the change handlers, which raise through RaiseSettingsChanged, report
 * nothing then. Only the panel for the selected fill style is visible. Colours arrive as objects
 * and become nullable Colors, null for anything unreadable. The image button stores the chosen
 * file name and full path before raising ImageSet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Animator.Events;
using Animator.Model;
using Microsoft.Win32;

namespace Animator.Controls
{
    /// <summary>
    /// Background editor of the properties panel: fill style, colour, gradient (two colours and an
    /// angle) and image. SetValues shows the values of the selection (fill style -1 = mixed); a
    /// change by the user raises SettingsChanged with the name of the changed property, choosing
    /// an image raises ImageSet and removing it raises ImageResetting.
    /// </summary>
    public partial class UserControlBackground : UserControl
    {
        /// <summary>
        /// True while the controls are filled from code; RaiseSettingsChanged is silent then, so
        /// filling is not reported as a user edit.
        /// </summary>
        private bool isLoading;
        private Project project;

        public event EventHandler<StringEventArgs> SettingsChanged;
        public event EventHandler ImageSet;
        public event EventHandler<StringEventArgs> ImageResetting;

        public UserControlBackground()
        {
            InitializeComponent();
            // The items are added with isLoading set, so any selection event raised while filling
            // stays silent.
            isLoading = true;
            foreach (FillStyles style in Enum.GetValues(typeof(FillStyles)))
                comboBoxFillStyle.Items.Add(style);
            isLoading = false;
            // No item is selected yet, so FillStyle reads None and all three panels start
            // collapsed.
            UpdatePanels();
        }

        public FillStyles FillStyle
        {
            // Falls back to None when nothing is selected, as happens after SetValues gets a value
            // outside the enum.
            get { return comboBoxFillStyle.SelectedItem is FillStyles ? (FillStyles)comboBoxFillStyle.SelectedItem : FillStyles.None; }
        }

        public Color? BackColor
        {
            get { return colorPickerBack.SelectedColor; }
        }

        public Color? GradientColor1
        {
            get { return colorPickerGradient1.SelectedColor; }
        }

        public Color? GradientColor2
        {
            get { return colorPickerGradient2.SelectedColor; }
        }

        public int GradientAngle
        {
            // An empty up-down reads as 0 degrees.
            get { return udGradientAngle.Value ?? 0; }
        }

        /// <summary>
        /// The image's file name in the project media folder.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// The full path of the image the user chose last.
        /// </summary>
        public string ImageSourcePath { get; private set; }

        public void SetProject(Project project)
        {
            this.project = project;
        }

        public void RemoveProject()
        {
            project = null;
        }

        public void SetValues(FillStyles fillStyle, object backColor, object gradientColor1, object gradientColor2, int gradientAngle, string imagePath, bool notButton)
        {
            isLoading = true;
            try
            {
                // An undefined value, such as -1 for a mixed selection, clears the selection;
                // FillStyle then reads None and UpdatePanels hides every panel.
                comboBoxFillStyle.SelectedItem = Enum.IsDefined(typeof(FillStyles), fillStyle) ? (object)fillStyle : null;
                colorPickerBack.SelectedColor = ToColor(backColor);
                colorPickerGradient1.SelectedColor = ToColor(gradientColor1);
                colorPickerGradient2.SelectedColor = ToColor(gradientColor2);
                udGradientAngle.Value = gradientAngle;
                ImagePath = imagePath;
                textBlockImage.Text = imagePath ?? "";
                buttonChooseImage.IsEnabled = notButton;
                UpdatePanels();
            }
            finally
            {
                // Reset in finally so an exception while filling cannot leave the events
                // suppressed.
                isLoading = false;
            }
        }

        /// <summary>
        /// Accepts a Color or a colour text the converter understands; null, an empty text or a
        /// text it rejects with a FormatException gives null, so the picker shows no colour.
        /// </summary>
        private static Color? ToColor(object value)
        {
            if (value == null || value.ToString() == "") return null;
            if (value is Color) return (Color)value;
            try
            {
                return (Color)ColorConverter.ConvertFromString(value.ToString());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private void UpdatePanels()
        {
            panelColor.Visibility = FillStyle == FillStyles.Color ? Visibility.Visible : Visibility.Collapsed;
            panelGradient.Visibility = FillStyle == FillStyles.Gradient ? Visibility.Visible : Visibility.Collapsed;
            panelImage.Visibility = FillStyle == FillStyles.Image ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RaiseSettingsChanged(string propName)
        {
            if (!isLoading)
                SettingsChanged?.Invoke(this, new StringEventArgs(propName));
        }

        private void comboBoxFillStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The visible panel follows the choice even while loading; only the event is
            // suppressed.
            UpdatePanels();
            RaiseSettingsChanged("FillStyle");
        }

        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // Each colour picker carries its property name in Tag, so one handler serves all
            // three.
            RaiseSettingsChanged(((FrameworkElement)sender).Tag.ToString());
        }

        private void udGradientAngle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            RaiseSettingsChanged("GradientAngle");
        }

        private void buttonChooseImage_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = Properties.Resources.FileFilterImg;
            if (dialog.ShowDialog() != true)
                return;
            // The path is lowered, so both ImageSourcePath and ImagePath are lower case;
            // C:\Pics\Sky.PNG gives sky.png as ImagePath.
            ImageSourcePath = dialog.FileName.ToLower();
            ImagePath = System.IO.Path.GetFileName(ImageSourcePath);
            textBlockImage.Text = ImagePath;
            ImageSet?.Invoke(this, EventArgs.Empty);
        }

        private void buttonResetImage_Click(object sender, RoutedEventArgs e)
        {
            // Raised before ImagePath is cleared, so handlers can still read the old file name;
            // the text names the property to reset.
            ImageResetting?.Invoke(this, new StringEventArgs("BackgroundImagePath"));
            ImagePath = null;
            textBlockImage.Text = "";
        }
    }
}
