/*
 * Wraps two user32 calls under other names: one turns a window's client coordinates into screen
 * coordinates in place, the other moves and resizes a window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
namespace WebAnimator
{
	internal static class OutlineType
	{
		[DllImport("user32.dll", EntryPoint = "ClientToScreen")]
		internal static extern bool OpenTreeNode(IntPtr hWnd, ref OutlineType.IconConverter point);
		
		[DllImport("user32.dll", EntryPoint = "MoveWindow")]
		internal static extern bool ConnectConfig(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
		public struct IconConverter
		{
			public int parentHandler;
			public int pathLength;
			public IconConverter(int x, int y)
			{
				this.parentHandler = x;
				this.pathLength = y;
			}
			/// <summary>
			/// Convert.ToInt32 rounds halves to even, so an X of 2.5 gives 2 and 3.5 gives 4.
			/// </summary>
			public IconConverter(System.Windows.Point point)
			{
				this.parentHandler = System.Convert.ToInt32(point.X);
				this.pathLength = System.Convert.ToInt32(point.Y);
			}
		}
	}
}
