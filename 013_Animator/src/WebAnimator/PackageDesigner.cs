/*
 * Exposes two user32 calls under local names: ClientToScreen converts a window-client point to
 * screen coordinates, and MoveWindow sets a window's position and size. ViewConverter supplies the
 * two-int point layout that ClientToScreen reads and writes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
namespace WebAnimator
{
    internal static class PackageDesigner
    {
        [DllImport("user32.dll", EntryPoint = "ClientToScreen")]
        internal static extern bool BatchBuildMenuItem(IntPtr hWnd, ref ViewConverter point);

        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        internal static extern bool SelectEmulator(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        public struct ViewConverter
        {
            public int currentFilter;
            public int childVersion;

            public ViewConverter(int x, int y)
            {
                this.currentFilter = x;
                this.childVersion = y;
            }
            public ViewConverter(Point point)
            {
                // Convert.ToInt32 rounds WPF double coordinates to the nearest integer, with
                // halves going to even, so 2.5 becomes 2 and 3.5 becomes 4.
                currentFilter = Convert.ToInt32(point.X);
                childVersion = Convert.ToInt32(point.Y);
            }
        }
    }
}
