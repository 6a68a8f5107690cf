/*
 * Keeps a separate window that carries a WebBrowser laid exactly over a target element of another
 * window. The constructor makes the target's window its owner and shows it once that window is
 * visible. Moves of that window and size changes of the target call UpdatePosition, which converts
 * the target's bounds to screen pixels and moves the native window there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace WebBrowserOnTransparentWindow
{
    public partial class WebBrowserOverlay : Window
    {
        private FrameworkElement _placementTarget;

        public WebBrowserOverlay(FrameworkElement placementTarget)
        {
            InitializeComponent();

            _placementTarget = placementTarget;

            Window win = Window.GetWindow(placementTarget);
            win.LocationChanged += (s, e) => this.UpdatePosition(); // Follow the window as it moves.
            _placementTarget.SizeChanged += (s, e) => this.UpdatePosition(); // Follow the target element's moves.

            if (win.IsVisible)
            {
                this.Owner = win;
                Show();
            }
            else
            {
                // Do not show until the window is eventually loaded.
                win.IsVisibleChanged += delegate
                {
                    if (win.IsVisible)
                    {
                        this.Owner = win;
                        this.Show();
                    }
                };
            }
        }

        public WebBrowser WebBrowser
        {
            get { return this.webBrowser; }
        }

        private void UpdatePosition()
        {
            // Target origin in the owner's device-independent units, then scaled to device pixels;
            // at 144 DPI a 100 by 50 target becomes 150 by 75 pixels.
            Point position = _placementTarget.TranslatePoint(new Point(), this.Owner);
            Point size = new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight);
            HwndSource ownerSource = (HwndSource)PresentationSource.FromVisual(this.Owner);
            CompositionTarget compositionTarget = ownerSource.CompositionTarget;
            position = compositionTarget.TransformToDevice.Transform(position);
            size = compositionTarget.TransformToDevice.Transform(size);

            var screenPosition = new WebAnimator.NativeMethods.POINT(position);
            // ClientToScreen turns the owner-relative pixel point into screen coordinates, as
            // MoveWindow needs for a top-level window.
            WebAnimator.NativeMethods.ClientToScreen(ownerSource.Handle, ref screenPosition);
            var screenSize = new WebAnimator.NativeMethods.POINT(size);
            WebAnimator.NativeMethods.MoveWindow(((HwndSource)PresentationSource.FromVisual(this)).Handle, screenPosition.X, screenPosition.Y, screenSize.X, screenSize.Y, true);
        }
    }
}
