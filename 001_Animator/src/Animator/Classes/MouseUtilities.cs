/*
 * Returns the mouse cursor position in the coordinate space of a given WPF visual. It reads the
 * screen position through Win32, converts it to the hosting window's client area, then subtracts
 * the visual's offset from the window root.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Animator.Classes
{
    public class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref POINT lpPoint);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

        public static Point GetMousePosition(Visual relativeTo)
        {
            POINT point = new POINT();
            GetCursorPos(ref point);

            var source = (HwndSource)PresentationSource.FromVisual(relativeTo);
            // The cast requires relativeTo to be shown in an HwndSource-backed window. For
            // example, client point (300, 200) with the visual's origin at (100, 50) gives (200,
            // 150).
            ScreenToClient(source.Handle, ref point);

            var transform = relativeTo.TransformToAncestor(source.RootVisual);

            var result = transform.Transform(new Point(0, 0));

            return new Point(point.X - result.X, point.Y - result.Y);
        }
    }
}
