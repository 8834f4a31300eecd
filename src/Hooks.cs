/*
 * Window hooks. WindowHook subclasses a window by replacing its window proc and passes every
 * message on to the proc it replaced. Several such hooks may sit on one window; each answers the
 * registered message msgWinProcIsOBDELIXWinProc, and one that is removed while another is above
 * it asks that one, by msgDeletedProcInHooksChain, to link past it. HostWindowHook watches an
 * Office host window for activation and destruction, EXCommandBarHook watches a toolbar window
 * for being shown, hidden or resized, and WndProcHook follows the focus through a WH_CALLWNDPROC
 * hook of the thread.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;

	#region WindowHook class
	/// <summary>
	/// Subclasses one window through its GWL_WNDPROC and keeps the chain of such hooks whole.
	/// </summary>
	internal abstract class WindowHook : IDisposable
	{
		private bool disposed = false;
		protected IntPtr hwnd;
		private IntPtr oldProc;
		private IntPtr thisProc;
		/// <summary>
		/// Kept so that the delegate lives as long as its proc is installed.
		/// </summary>
		private Win32API.WndProc wndProc;

		protected WindowHook(IntPtr hwnd)
		{
			this.hwnd = hwnd;
			this.wndProc = new Win32API.WndProc(this.WindowProc);
			this.thisProc = Marshal.GetFunctionPointerForDelegate(this.wndProc);
			this.oldProc = Win32API.SetWindowLong(hwnd, Win32API.GWL_WNDPROC, this.thisProc);
		}
		internal IntPtr Handle
		{
			get { return this.hwnd; }
		}
		/// <summary>
		/// Runs before the window's own proc; returns true when the window's proc is not to see the
		/// message.
		/// </summary>
		protected abstract bool OnMessage(uint msg, IntPtr wParam, IntPtr lParam);

		private IntPtr WindowProc(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			if (msg == OBDELIXAdapterManager.msgWinProcIsOBDELIXWinProc)
				return (IntPtr)OBDELIXAdapterManager.IsOBDELIXWinProc;
			if (msg == OBDELIXAdapterManager.msgDeletedProcInHooksChain)
			{
				if (wParam == this.oldProc)
				{
					this.oldProc = lParam;
					return IntPtr.Zero;
				}
			}
			else if (!this.disposed && this.OnMessage(msg, wParam, lParam))
				return IntPtr.Zero;
			return Win32API.CallWindowProc(this.oldProc, hwnd, msg, wParam, lParam);
		}
		public virtual void Dispose()
		{
			if (!this.disposed)
			{
				this.disposed = true;
				if (Win32API.GetWindowLong(this.hwnd, Win32API.GWL_WNDPROC) == this.thisProc)
					Win32API.SetWindowLong(this.hwnd, Win32API.GWL_WNDPROC, this.oldProc);
				else if (Win32API.SendMessage(this.hwnd, OBDELIXAdapterManager.msgWinProcIsOBDELIXWinProc,
						IntPtr.Zero, IntPtr.Zero) == (IntPtr)OBDELIXAdapterManager.IsOBDELIXWinProc)
					Win32API.SendMessage(this.hwnd, OBDELIXAdapterManager.msgDeletedProcInHooksChain,
						this.thisProc, this.oldProc);
				else
					// Another proc sits above this one and cannot unlink it: it stays callable.
					GCHandle.Alloc(this.wndProc);
			}
			GC.SuppressFinalize(this);
		}
	}
	#endregion

	#region Hooks class
	/// <summary>
	/// The host window hooks of one adapter manager.
	/// </summary>
	internal class Hooks : CollectionBase, IDisposable
	{
		private OBDELIXAdapterManager owner;

		internal Hooks(OBDELIXAdapterManager owner)
		{
			this.owner = owner;
		}
		internal OBDELIXAdapterManager Owner
		{
			get { return this.owner; }
		}
		internal void Add(HostWindowHook hook)
		{
			List.Add(hook);
		}
		internal void Remove(HostWindowHook hook)
		{
			if (List.IndexOf(hook) != -1)
				List.Remove(hook);
		}
		internal HostWindowHook IndexOf(IntPtr hwnd)
		{
			foreach (HostWindowHook hook in this)
				if (hook.Handle == hwnd)
					return hook;
			return null;
		}
		public void Dispose()
		{
			// Each hook removes itself from the list when disposed.
			while (List.Count > 0)
				((HostWindowHook)List[0]).Dispose();
		}
	}
	#endregion

	#region HostWindowHook class
	/// <summary>
	/// Hooks an Office host window: on activation it gives the focus back to the hosted control
	/// that had it, and on destruction it removes itself.
	/// </summary>
	internal class HostWindowHook : WindowHook
	{
		private Hooks hooks;

		internal HostWindowHook(IntPtr hwnd, Hooks hooks) : base(hwnd)
		{
			this.hooks = hooks;
			hooks.Add(this);
		}
		protected override bool OnMessage(uint msg, IntPtr wParam, IntPtr lParam)
		{
			if (msg == Win32API.WM_DESTROY)
				this.Dispose();
			else if ((msg == Win32API.WM_ACTIVATE) && ((wParam.ToInt32() & 0xFFFF) != Win32API.WA_INACTIVE))
			{
				bool focusSet = false;
				foreach (EXCommandBarItem item in this.hooks.Owner)
				{
					if ((item.HostWindowHWND == this.hwnd) && item.NeedSetFocus && (item.LastActive == this.hwnd))
					{
						Win32API.SetFocus(item.LastFocused);
						focusSet = true;
					}
				}
				// The host's own proc would take the focus for itself.
				return focusSet;
			}
			return false;
		}
		public override void Dispose()
		{
			base.Dispose();
			this.hooks.Remove(this);
		}
	}
	#endregion

	#region EXCommandBarHook class
	/// <summary>
	/// Hooks a toolbar window, so that its controls are shown, hidden and placed with it.
	/// </summary>
	internal class EXCommandBarHook : WindowHook
	{
		private EXCommandBarItem item;
		/// <summary>
		/// Set while the toolbar window is hidden.
		/// </summary>
		internal bool Hidden = false;

		internal EXCommandBarHook(EXCommandBarItem item, IntPtr commandBarHWND) : base(commandBarHWND)
		{
			this.item = item;
		}
		protected override bool OnMessage(uint msg, IntPtr wParam, IntPtr lParam)
		{
			if (msg == Win32API.WM_SHOWWINDOW)
			{
				this.Hidden = (wParam == IntPtr.Zero);
				if (this.Hidden)
					this.item.Hide(false);
				else
					this.item.Show();
			}
			else if (msg == Win32API.WM_SIZE)
			{
				this.item.SizeChanged();
				if (Win32API.IsWindowVisible(this.hwnd) && !this.item.visible)
					this.item.Show();
			}
			return false;
		}
	}
	#endregion

	#region WndProcHook class
	/// <summary>
	/// A WH_CALLWNDPROC hook of the current thread that records which hosted control had the focus
	/// last.
	/// </summary>
	internal class WndProcHook : IDisposable
	{
		private IntPtr hook;
		/// <summary>
		/// Kept so that the delegate lives as long as the hook is installed.
		/// </summary>
		private Win32API.HookProc hookProc;

		internal WndProcHook()
		{
			this.hookProc = new Win32API.HookProc(this.HookCallback);
			this.hook = Win32API.SetWindowsHookEx(Win32API.WH_CALLWNDPROC, this.hookProc, IntPtr.Zero,
				Win32API.GetCurrentThreadId());
		}
		private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
		{
			if (nCode >= 0)
			{
				Win32API.CWPSTRUCT message = (Win32API.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32API.CWPSTRUCT));
				if (message.message == Win32API.WM_SETFOCUS)
					this.FocusChanged(message.hwnd);
			}
			return Win32API.CallNextHookEx(this.hook, nCode, wParam, lParam);
		}
		/// <summary>
		/// Only the item whose container holds the focused window keeps NeedSetFocus.
		/// </summary>
		private void FocusChanged(IntPtr hwnd)
		{
			OBDELIXAdapterManager manager = OBDELIXAdapterManager.Manager;
			if (manager == null)
				return;
			foreach (EXCommandBarItem item in manager)
			{
				item.NeedSetFocus = false;
				for (IntPtr h = hwnd; h != IntPtr.Zero; h = Win32API.GetParent(h))
				{
					if (item.IndexOfChildHandle(h) != null)
					{
						item.LastFocused = hwnd;
						item.LastActive = Win32API.GetActiveWindow();
						item.NeedSetFocus = true;
						break;
					}
				}
			}
		}
		public void Dispose()
		{
			if (this.hook != IntPtr.Zero)
			{
				Win32API.UnhookWindowsHookEx(this.hook);
				this.hook = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}
	}
	#endregion
}
