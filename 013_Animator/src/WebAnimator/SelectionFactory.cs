/*
 * Declares Win32 user32 imports. SortView converts a client-area point to screen coordinates in
 * place, and ConnectConnection moves and resizes a window. FormOptions is two sequential ints, the
 * layout of POINT.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows;

namespace WebAnimator
{
    internal static class SelectionFactory
    {
        public struct FormOptions
        {
            public int X;
            public int Y;

            public FormOptions(int x, int y)
            {
                X = x;
                Y = y;
            }
            public FormOptions(Point p)
            {
                // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                X = Convert.ToInt32(p.X);
                Y = Convert.ToInt32(p.Y);
            }
        }

        [DllImport("user32.dll", EntryPoint = "ClientToScreen")]
        internal static extern bool SortView(IntPtr windowHandle, ref FormOptions point);

        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        internal static extern bool ConnectConnection(IntPtr windowHandle, int x, int y, int width, int height, bool repaint);
    }
}
