/*
 * Declares user32 functions for moving a window and for converting client coordinates to screen
 * coordinates, plus a two-int point struct for them.
 */
using System;
using System.Windows;


namespace WebAnimator
{
    /// <summary>
    /// user32 窗口相关的本机方法
    /// </summary>
    internal static class DiskList
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ClientToScreen(IntPtr hwnd, ref WindowQueue point);

        /// <summary>
        /// Laid out as two sequential 32-bit ints like the native POINT, and passed by ref so
        /// ClientToScreen writes the screen coordinates back.
        /// </summary>
        public struct WindowQueue
        {
            public int X;
            public int Y;

            public WindowQueue(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }

            public WindowQueue(Point position)
            {
                // Convert.ToInt32 rounds to nearest with ties to even: 2.5 becomes 2, and 3.5
                // becomes 4.
                this.X = Convert.ToInt32(position.X);
                this.Y = Convert.ToInt32(position.Y);
            }
        }

    }
}
