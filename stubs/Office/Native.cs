/*
 * Stand-in support: the calls into the Windows stand-in (stubs/win32, libwin32stub.so) with which
 * the Office stand-in makes and drives its windows, and with which a test or the example plays the
 * user (focus, activation) and reads the window table.
 */
namespace ObroVik.ToolbarControls.Stubs
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Window functions of the Windows stand-in.
	/// </summary>
	public static class Native
	{
		public const uint WS_CHILD = 0x40000000;
		public const uint WS_VISIBLE = 0x10000000;
		private const string Library = "win32stub";

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;
		}

		[DllImport(Library, CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateWindowEx(uint exStyle, string className, string title, uint style,
			int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
		[DllImport(Library)]
		public static extern bool DestroyWindow(IntPtr hwnd);
		[DllImport(Library)]
		public static extern bool ShowWindow(IntPtr hwnd, int command);
		[DllImport(Library)]
		public static extern bool MoveWindow(IntPtr hwnd, int x, int y, int width, int height, bool repaint);
		[DllImport(Library)]
		public static extern bool IsWindowVisible(IntPtr hwnd);
		[DllImport(Library)]
		public static extern bool ClientToScreen(IntPtr hwnd, ref POINT point);
		[DllImport(Library)]
		public static extern IntPtr GetParent(IntPtr hwnd);
		[DllImport(Library)]
		public static extern IntPtr GetFocus();
		[DllImport(Library)]
		public static extern IntPtr SetFocus(IntPtr hwnd);
		[DllImport(Library)]
		public static extern IntPtr SetActiveWindow(IntPtr hwnd);
	}
}
