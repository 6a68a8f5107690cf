/*
 * Declares two user32 calls, ClientToScreen and MoveWindow, under other names, plus a point struct
 * whose first field holds x and second holds y, built from ints or a WPF Point.
 */
using System;
using System.Runtime.InteropServices;

namespace WebAnimator
{
	internal static class ContextLayout
	{
		[DllImport("user32.dll", EntryPoint = "ClientToScreen")]
		internal static extern bool JoinSymbol(IntPtr hWnd, ref ImageOptions point);

		[DllImport("user32.dll", EntryPoint = "MoveWindow")]
		internal static extern bool HideControl(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

		public struct ImageOptions
		{
			public int messageLength;
			public int nextLock;

			public ImageOptions(int x, int y)
			{
				messageLength = x;
				nextLock = y;
			}

			public ImageOptions(global::System.Windows.Point point)
			{
				// Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
				messageLength = Convert.ToInt32(point.X);
				nextLock = Convert.ToInt32(point.Y);
			}
		}
	}
}
