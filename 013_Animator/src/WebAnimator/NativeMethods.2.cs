/*
 * Declares two user32 calls. ClientToScreen converts a client-area point to screen coordinates in
 * place through a ref POINT. MoveWindow sets a window's position and size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WinForms = System.Windows.Forms;

namespace WebAnimator
{
    internal static class NativeMethods
    {
        public struct POINT
        {
            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }

            public POINT(System.Windows.Point point)
            {
                // Convert.ToInt32 rounds halves to the nearest even number, so 2.5 becomes 2 and
                // 3.5 becomes 4.
                X = System.Convert.ToInt32(point.X);
                Y = System.Convert.ToInt32(point.Y);
            }

            public int X;
            public int Y;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ClientToScreen(IntPtr hwnd, ref POINT lpPoint);


        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
    }
}
