/*
 * Declares user32 calls that convert a client point to screen coordinates in place and move or
 * resize a window, plus the POINT struct ClientToScreen takes.
 */
using System;
using System.Runtime.InteropServices;

namespace WebAnimator {
	internal static class NativeMethods {
		[DllImport("user32.dll", EntryPoint = "ClientToScreen")]
		internal static extern Boolean ClientToScreen(IntPtr hWnd, ref NativeMethods.POINT point);

		[DllImport("user32.dll", EntryPoint = "MoveWindow")]
		internal static extern Boolean MoveWindow(IntPtr hWnd, Int32 x, Int32 y, Int32 width, Int32 height, Boolean repaint);

		/// <summary>
		/// Native point structure in screen or client coordinates.
		/// </summary>
		public struct POINT {
			public Int32 X;
			public Int32 Y;

			public POINT(Int32 x, Int32 y) {
				this.X = x;
				this.Y = y;
			}

			public POINT(System.Windows.Point point) {
				// Convert.ToInt32 rounds to nearest with ties to even, so 2.5 gives 2 and 3.5
				// gives 4.
				this.X = Convert.ToInt32(point.X);
				Y = Convert.ToInt32(point.Y);
			}
		}
	}
}
