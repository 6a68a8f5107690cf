/*
 * Declares two user32 functions and an int point struct passed to them by reference, letting WPF
 * points be mapped from client to screen coordinates and windows be moved.
 */
using System;
using System.Windows;

namespace WebAnimator
{
    internal static class PageResolver
    {
        public struct NativePoint
        {
            public int X;
            public int Y;

            public NativePoint(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }

            public NativePoint(Point point)
            {
                // Convert.ToInt32 rounds ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
                this.X = Convert.ToInt32(point.X);
                this.Y = Convert.ToInt32(point.Y);
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ClientToScreen")]
        internal static extern bool ClientToScreen(System.IntPtr windowHandle, ref NativePoint point);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "MoveWindow")]
        internal static extern bool MoveWindow(System.IntPtr windowHandle, int x, int y, int width, int height, bool repaint);
    }
}
