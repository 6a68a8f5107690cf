/*
 * Dialog that asks whether a video comes from a local file or from YouTube, opened centered on the
 * mouse pointer. Choosing local closes it at once with DialogResult true. Choosing YouTube keeps
 * it open, hides both choice buttons, shows the YouTube control and a disabled OK button, and
 * binds the window to a new EYoutube. OK becomes enabled once that object's VideoId is non-empty.
 * After a true result, callers read SelectedSource and, for YouTube, DummyYoutube.
 */
using Animator.Model;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using static System.Windows.Forms.Control;

namespace Animator.Windows
{
    public partial class ChooseVideoSource : Window
    {
        public enum SourceTypes { Local, Youtube };

        public SourceTypes? SelectedSource;

        /// <summary>
        /// Null until the YouTube choice is made. It then becomes the window's DataContext, which
        /// the YouTube control edits.
        /// </summary>
        public EYoutube DummyYoutube { get; set; }

        public ChooseVideoSource()
        {
            Loaded += ChooseVideoSource_Loaded;
            InitializeComponent();
            userControlYoutube.SetInStandaloneMode();
            PreviewKeyUp += ChooseImageSource_PreviewKeyUp;
        }

        private void ChooseImageSource_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                this.DialogResult = false;
        }

        private void ChooseVideoSource_Loaded(object sender, RoutedEventArgs e)
        {
            CenterOnMousePosition();
        }

        private void CenterOnMousePosition()
        {
            // Windows Forms MousePosition gives device pixels, which are converted to WPF units.
            // Half the window size is then subtracted so the pointer sits at the window's center.
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point cc = GetMousePosition();
            Point mouse = m.Transform(new Point(cc.X, cc.Y));
            Left = mouse.X - ActualWidth / 2;
            Top = mouse.Y - ActualHeight / 2;
        }

        public System.Windows.Point GetMousePosition()
        {
            var point = MousePosition;
            return new System.Windows.Point(point.X, point.Y);
        }

        private void buttonLocal_Click(object sender, RoutedEventArgs e)
        {
            SelectedSource = SourceTypes.Local;
            this.DialogResult = true;
        }

        private void buttonOnline_Click(object sender, RoutedEventArgs e)
        {
            // SelectedSource is set to Youtube here and stays so if the user then cancels, so
            // callers must check DialogResult before reading it.
            SelectedSource = SourceTypes.Youtube;
            stackPanelButtons.HorizontalAlignment = HorizontalAlignment.Right;
#pragma warning disable CS0618 // Typ oder Element ist veraltet
            userControlYoutube.Visibility = Visibility.Visible;
#pragma warning restore CS0618 // Typ oder Element ist veraltet
#pragma warning disable CS0618 // Typ oder Element ist veraltet
            buttonOk.Visibility = Visibility.Visible;
#pragma warning restore CS0618 // Typ oder Element ist veraltet
            buttonOk.IsEnabled = false;
#pragma warning disable CS0618 // Typ oder Element ist veraltet
            buttonOnline.Visibility = Visibility.Collapsed;
#pragma warning restore CS0618 // Typ oder Element ist veraltet
#pragma warning disable CS0618 // Typ oder Element ist veraltet
            buttonLocal.Visibility = Visibility.Collapsed;
#pragma warning restore CS0618 // Typ oder Element ist veraltet

            // A fresh EYoutube is created on each click. It is subscribed before it becomes the
            // DataContext, so VideoId changes from the bound control reach the OK-button check.
            DummyYoutube = new EYoutube();
            DummyYoutube.PropertyChanged += DummyYoutube_PropertyChanged;
            DataContext = DummyYoutube;
        }

        private void DummyYoutube_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DummyYoutube.VideoId))
            {
                buttonOk.IsEnabled = !string.IsNullOrEmpty(DummyYoutube.VideoId);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
