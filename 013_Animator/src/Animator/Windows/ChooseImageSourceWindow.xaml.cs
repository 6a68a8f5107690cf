/*
 * Small dialog that asks whether an image comes from a local or an online source. On load it
 * centers itself on the mouse pointer. Each of the two choice buttons stores SelectedSource and
 * closes with DialogResult true, while Escape or Cancel closes with false and leaves
 * SelectedSource null.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static System.Windows.Forms.Control;

namespace Animator.Windows
{
    public partial class ChooseImageSource : Window
    {
        public enum SourceTypes { Local, Online };

        public SourceTypes? SelectedSource;

        public ChooseImageSource()
        {
            Loaded += ChooseImageSource_Loaded;
            InitializeComponent();
            PreviewKeyUp += ChooseImageSource_PreviewKeyUp;
        }

        private void ChooseImageSource_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.DialogResult = false;
        }

        private void ChooseImageSource_Loaded(object sender, RoutedEventArgs e)
        {
            CenterOnMousePosition();
        }

        private void CenterOnMousePosition()
        {
            // MousePosition, from the Windows Forms Control class, is in device pixels, and
            // TransformFromDevice converts it to WPF units before centering. For example, at a
            // scale of 1.5 a pointer at (1500, 900) maps to (1000, 600), and a 300 by 200 window
            // gets Left 850 and Top 500.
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
            SelectedSource = SourceTypes.Online;
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
