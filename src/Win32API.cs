/*
 * The Windows functions that the library calls: user32 for windows, messages, focus and hooks,
 * kernel32 for the thread id, ole32 for the running object table and oleacc for the window of an
 * accessible object. MainWindowFinder finds the main window of a process among the top-level
 * windows.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.Text;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using Accessibility;

	/// <summary>
	/// Windows API imports used by the adapters, the hooks and the control containers.
	/// </summary>
	internal sealed class Win32API
	{
		/// <summary>
		/// Only static members are used; the private constructor keeps anyone from making an
		/// instance.
		/// </summary>
		private Win32API()
		{
		}

		#region Constants and types
		/// <summary>
		/// Index for GetWindowLong and SetWindowLong that reads or replaces a window's proc;
		/// WindowHook subclasses windows through it and checks with it whether its own proc is
		/// still on top.
		/// </summary>
		internal const int GWL_WNDPROC = -4;
		/// <summary>
		/// Hook type that sees each message sent to a window of the hooked thread before that
		/// window's proc runs; WndProcHook uses it to catch WM_SETFOCUS.
		/// </summary>
		internal const int WH_CALLWNDPROC = 4;
		internal const uint WM_DESTROY = 0x0002;
		internal const uint WM_SIZE = 0x0005;
		internal const uint WM_ACTIVATE = 0x0006;
		internal const uint WM_SETFOCUS = 0x0007;
		internal const uint WM_SHOWWINDOW = 0x0018;
		/// <summary>
		/// Compared with the low word of WM_ACTIVATE's wParam, which HostWindowHook takes with a
		/// 0xFFFF mask; the high word carries other state.
		/// </summary>
		internal const int WA_INACTIVE = 0;

		/// <summary>
		/// Commands for GetWindow; MainWindowFinder asks for GW_OWNER to tell owned windows from
		/// unowned ones.
		/// </summary>
		internal enum GW : uint
		{
			GW_OWNER = 4,
			GW_CHILD = 5
		}

		/// <summary>
		/// Sequential layout lets ScreenToClient write x and y in place through the ref parameter.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct POINT
		{
			internal int x;
			internal int y;
			internal POINT(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
			/// <summary>
			/// Lets SetLocation assign the converted point straight to Form.Location.
			/// </summary>
			public static implicit operator System.Drawing.Point(POINT point)
			{
				return new System.Drawing.Point(point.x, point.y);
			}
		}

		/// <summary>
		/// The message as a WH_CALLWNDPROC hook receives it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct CWPSTRUCT
		{
			/// <summary>
			/// Field order must match the native struct, because HookCallback copies it from the
			/// hook's lParam with PtrToStructure.
			/// </summary>
			internal IntPtr lParam;
			internal IntPtr wParam;
			internal uint message;
			internal IntPtr hwnd;
		}

		internal delegate bool EnumChildWindowsDelegate(IntPtr hwnd, int lParam);
		internal delegate bool EnumThreadWindowsDelegate(IntPtr hwnd, int lParam);
		internal delegate bool EnumWindowsDelegate(IntPtr hwnd, int lParam);
		/// <summary>
		/// Matches a window proc, so that WindowHook can turn its delegate into a function pointer
		/// for GWL_WNDPROC.
		/// </summary>
		internal delegate IntPtr WndProc(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
		internal delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
		#endregion

		#region user32
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern uint RegisterWindowMessage(string lpString);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetForegroundWindow();
		[DllImport("user32.dll")]
		internal static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetActiveWindow();
		[DllImport("user32.dll")]
		internal static extern IntPtr SetActiveWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		internal static extern IntPtr SetFocus(IntPtr hWnd);
		[DllImport("user32.dll")]
		internal static extern bool IsWindowVisible(IntPtr hWnd);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);
		[DllImport("user32.dll")]
		internal static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildWindowsDelegate lpEnumFunc, int lParam);
		[DllImport("user32.dll")]
		internal static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadWindowsDelegate lpfn, int lParam);
		[DllImport("user32.dll")]
		internal static extern bool EnumWindows(EnumWindowsDelegate lpEnumFunc, int lParam);
		[DllImport("user32.dll")]
		internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetParent(IntPtr hWnd);
		[DllImport("user32.dll")]
		internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
		[DllImport("user32.dll")]
		internal static extern bool LockWindowUpdate(IntPtr hWndLock);
		[DllImport("user32.dll")]
		internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("user32.dll")]
		internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
		[DllImport("user32.dll")]
		internal static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);
		/// <summary>
		/// Carries the registered messages with which hooks on one window ask whether the proc
		/// above them is theirs and ask it to link past them.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// Returns the proc that was replaced; WindowHook keeps it as oldProc and passes on to it
		/// every message it does not swallow.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll")]
		internal static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// With a zero module and the current thread's id, the hook covers only that thread's
		/// windows.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);
		[DllImport("user32.dll")]
		internal static extern bool UnhookWindowsHookEx(IntPtr hhk);
		[DllImport("user32.dll")]
		internal static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
		#endregion

		#region kernel32, ole32, oleacc
		[DllImport("kernel32.dll")]
		internal static extern uint GetCurrentThreadId();
		[DllImport("ole32.dll")]
		internal static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
		[DllImport("ole32.dll")]
		internal static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);
		[DllImport("oleacc.dll")]
		internal static extern int WindowFromAccessibleObject(IAccessible pacc, ref IntPtr phwnd);
		#endregion
	}

	/// <summary>
	/// Finds the main window of a process: a visible top-level window of it that has no owner.
	/// </summary>
	internal sealed class MainWindowFinder
	{
		/// <summary>
		/// Stored as uint so it compares directly with what GetWindowThreadProcessId reports.
		/// </summary>
		private uint processId;
		/// <summary>
		/// Stays zero until the callback accepts a window; Find treats zero as no match.
		/// </summary>
		private IntPtr found = IntPtr.Zero;

		private MainWindowFinder(int processId)
		{
			this.processId = (uint)processId;
		}

		/// <summary>
		/// Returns the process's main window, and throws when it has none.
		/// </summary>
		internal static IntPtr Find(int processId)
		{
			MainWindowFinder finder = new MainWindowFinder(processId);
			// The callback's delegate only has to live for this call, because EnumWindows returns
			// after the last callback.
			Win32API.EnumWindows(new Win32API.EnumWindowsDelegate(finder.EnumWindowsCallback), 0);
			if (finder.found == IntPtr.Zero)
				throw new InvalidOperationException("The process has no main window.");
			return finder.found;
		}

		private bool EnumWindowsCallback(IntPtr hwnd, int lParam)
		{
			uint windowProcessId;
			// The returned thread id is ignored; only the process id is compared.
			Win32API.GetWindowThreadProcessId(hwnd, out windowProcessId);
			// All three tests must pass: for example, a visible dialog of the same process is
			// skipped because GW_OWNER returns its owner, not zero.
			if ((windowProcessId == this.processId) && Win32API.IsWindowVisible(hwnd) &&
				(Win32API.GetWindow(hwnd, (uint)Win32API.GW.GW_OWNER) == IntPtr.Zero))
			{
				this.found = hwnd;
				// Returning false ends the enumeration, so the first matching window that
				// EnumWindows reports is the one found.
				return false;
			}
			return true;
		}
	}
}
