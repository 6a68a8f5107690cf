/*
 * Declares Win32 calls that convert a window's client coordinates to screen coordinates and move
 * or resize a window, plus a point struct laid out like the native POINT.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace WebAnimator
{
	internal static class AssistantScope
	{
		[DllImport("user32.dll", EntryPoint = "ClientToScreen")]
		internal static extern bool DetachNetwork(IntPtr hwnd, ref AssistantScope.PageList lpPoint);

		[DllImport("user32.dll", EntryPoint = "MoveWindow")]
		internal static extern bool FindAssembly(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

		public struct PageList
		{
			public PageList(int x, int y)
			{
				this.X = x;
				this.Y = y;
			}

			public PageList(Point p)
			{
				// Convert.ToInt32 rounds fractional WPF coordinates to the nearest integer, with
				// ties going to even: 2.5 becomes 2.
				this.X = Convert.ToInt32(p.X);
				this.Y = Convert.ToInt32(p.Y);
			}

			public int X;

			public int Y;
		}
	}
}
