/*
 * EXCommandBarItem tracks one Office toolbar: its COM object, its name, its host window, and once
 * found, the native toolbar window that the hosted controls are parented to. When that window is
 * not known at construction, a 500 ms timer searches the host's child windows for it by class name
 * and title, then installs a hook and shows the controls. Show and Hide reparent each control's
 * container window into the toolbar or out of it, with the host's redraw locked meanwhile. Word
 * hosts take a separate path. Each EXControlItem pairs a control with its native toolbar control,
 * found by tag, and with its container window, and removes itself from the toolbar's list when
 * disposed.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using System.Reflection;

	internal class EXCommandBarItem: System.Collections.CollectionBase, IDisposable
	{
		#region private members
		private bool disposed;
		/// <summary>
		/// Set while Show or Hide is running, so a reentrant call returns at once instead of
		/// reparenting twice.
		/// </summary>
		private bool locked;
		/// <summary>
		/// Tracks whether Show last ran; Show and Hide each return early if the state already
		/// matches.
		/// </summary>
		internal bool visible;
		private OBDELIXAdapterManager owner;

		private object commandBar;
		private string commandBarName;		
		private IntPtr hostWindowHWND;
		private IntPtr commandBarHWND;
		private Timer timer;
		private EXCommandBarHook hook;

		private IntPtr lastFocused;
		private IntPtr lastActive;
		private bool isWordEditor;
		private bool needSetFocus;
		#endregion
		/// <summary>
		/// 1 for a toolbar docked left or right, 0 for every other position, including floating.
		/// </summary>
		internal int location;
		internal bool isFloating;
		internal WndProcHook callWndProcHook;

		#region contructor & destructor
		internal EXCommandBarItem(OBDELIXAdapterManager owner, object commandBar, IntPtr hostWindowHWND, IntPtr commandBarHWND)
		{
			visible = false;
			disposed = false;
			locked = false;
			lastFocused = System.IntPtr.Zero;
			lastActive = System.IntPtr.Zero;

			this.owner = owner;
			if(owner != null)
				this.callWndProcHook =owner.wndProcHook;

			//Get command bar name
			this.commandBar = commandBar;
			commandBarName = (string)commandBar.GetType().InvokeMember("CommandBarName", BindingFlags.GetProperty, null, commandBar, null);
			// The COM Position value is cast straight to OBDELIXMsoBarPosition, so the two
			// enumerations must share numbering.
			OBDELIXMsoBarPosition position = (OBDELIXMsoBarPosition)commandBar.GetType().InvokeMember("Position", BindingFlags.GetProperty, null, commandBar, null);

			//Get command bar position
		    this.location = (position == OBDELIXMsoBarPosition.obdelixMsoBarLeft || position == OBDELIXMsoBarPosition.obdelixMsoBarRight) ? 1 : 0;
			this.isFloating = position == OBDELIXMsoBarPosition.obdelixMsoBarFloating;
		    
            this.hostWindowHWND = hostWindowHWND;

			//Check for MS Word mail message
			this.needSetFocus = false;
			this.isWordEditor = false;
			try
			{
                System.Text.StringBuilder ClassNameBuffer = new System.Text.StringBuilder(260);
				Win32API.GetClassName(this.hostWindowHWND, ClassNameBuffer, 260);
                // The class name is upper-cased before the comparison, so the match ignores case;
                // the result is exposed as IsWordMail.
                isWordEditor = (ClassNameBuffer.ToString().ToUpper() == "OPUSAPP");
			}
			catch{}

			this.commandBarHWND = commandBarHWND;		
			// A hook is installed only when the toolbar window is already known; otherwise the
			// timer enabled below looks for it later.
			if(commandBarHWND != System.IntPtr.Zero)
				hook = new EXCommandBarHook(this, commandBarHWND);
			else
				hook = null;

			timer = new Timer();
			timer.Enabled = false;
			// The 500 ms interval is the polling and deferral delay used by timerElapsed and
			// SetLocationLater.
			timer.Interval = 500;
			timer.Tick += new EventHandler(this.timerElapsed);
			if(commandBarHWND == System.IntPtr.Zero)
				timer.Enabled = true;
		}
		~EXCommandBarItem()
		{
			Dispose();
		}
		public void Dispose()
		{						
			if(!disposed)
			{
				disposed = true;
				if(hook != null)
					hook.Dispose();
				// Clear disposes the items, and each item removes itself from this list, which
				// lets Clear terminate.
				this.Clear();
				this.timer.Dispose();
				// Unregisters from the manager before dropping the reference; a second Dispose
				// call skips all of this because of the disposed flag.
				this.owner.Remove(this);
				this.owner = null;
				this.commandBar = null;
				this.hostWindowHWND = System.IntPtr.Zero;
				this.commandBarHWND = System.IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}
		#endregion
		#region public properties and operators
		internal EXControlItem this[int index] 
		{
			get 
			{ 
				return ((EXControlItem)List[index]); 
			} 
		}
		internal EXControlItem Items(int index)
		{
			return(this[index]);
		}
		#endregion
		#region private and internal methods
		internal void Remove(EXControlItem control)
		{
			if(List.IndexOf(control) != -1)
				List.Remove(control);
		}
		internal void Clear()
		{
			// Always disposes the item at index 0, relying on EXControlItem.Dispose to call
			// Remove; that removal is what shrinks Count.
			while(List.Count > 0)
				this[0].Dispose();
		}
		internal void AddControlItem(object control)
		{
			EXControlItem item = new EXControlItem(this, control);
			List.Add(item);
			// When the toolbar window exists, the earlier items are realigned to their native
			// positions as each new item is added.
			if(commandBarHWND != System.IntPtr.Zero)
				AdjustControlsBefore(item);
		}
		internal EXControlItem IndexOf(object control)
		{
			foreach (EXControlItem item in this)
				if(item.OBDELIXControl == control) return(item);
			return(null);
		}
		internal EXControlItem IndexOf(System.IntPtr formHWND)
		{
			foreach (EXControlItem item in this)
				if(item.Container.WindowHandle == formHWND) return(item);
			return(null);
		}
		internal EXControlItem IndexOfChildHandle(IntPtr hwnd)
		{
			foreach (EXControlItem item in this)
				if(item.Container.Handle == hwnd) return(item);
			return(null);
		}
		/// <summary>
		/// Returns null when there is one item and otherwise wraps around; for example, with 3
		/// items, forward from index 2 gives 0 and backward from 0 gives 2.
		/// </summary>
		internal EXControlItem GetNextControl(EXControlItem controlItem, bool forward)
		{
			if(Count == 1)
				return (null);
			int index = List.IndexOf(controlItem);
			if(forward)
			{
				if(++index >= Count)
					index = 0;
			}
			else
			{
				if(--index < 0)
					index = Count - 1;
			}
			return(this[index]);
		}
		internal void SetLocationLater()
		{
			// A tick already pending absorbs further requests, so repeated calls cause one
			// repositioning.
			if(timer.Enabled)
				return;
			timer.Enabled = true;
		}
		#endregion
		bool EnumChildWindowsCallback(IntPtr hwnd, int lParam)
		{
            System.Text.StringBuilder ClassNameBuffer = new System.Text.StringBuilder(260);
            System.Text.StringBuilder WindowTextBuffer = new System.Text.StringBuilder(260);
			Win32API.GetClassName(hwnd, ClassNameBuffer, 260);
			Win32API.GetWindowText(hwnd, WindowTextBuffer, 260);
			// Matches a child window whose class is MSOCOMMANDBAR (any case) and whose title
			// equals the toolbar name exactly; returning false stops the enumeration at the first
			// match.
			if(ClassNameBuffer.ToString().ToUpper() == "MSOCOMMANDBAR" && WindowTextBuffer.ToString() == commandBarName)
			{
				commandBarHWND = hwnd;
				return(false);
			}
			return(true);
		}
		private void timerElapsed(object sender, System.EventArgs e)
		{
			if(!timer.Enabled)
				return;
			try
			{
				if(commandBarHWND == System.IntPtr.Zero)
				{
					// Searches the host window's children for the toolbar window; when it is
					// found, the hook is created and the controls are shown.
					Win32API.EnumChildWindows(HostWindowHWND, new Win32API.EnumChildWindowsDelegate(EnumChildWindowsCallback), 0);
					if(commandBarHWND != System.IntPtr.Zero)
					{
						hook = new EXCommandBarHook(this, commandBarHWND);
						Show();
					}
					else timer.Enabled = true;
				}
				else
				{
					foreach (EXControlItem item in this)
						item.Container.SetLocation();
				}
			}
		    finally
			{
				// The search goes on every tick until the toolbar window is found; a
				// repositioning tick runs once.
				if(commandBarHWND != System.IntPtr.Zero)
					timer.Enabled = false;
			}		
		}
		internal void Show()
		{
			if(visible || locked)
				return;
			try
			{
				visible = true;
				locked = true;
				// Redraw of the host window stays locked while the containers are reparented, and
				// the finally always releases it, even after an exception.
				Win32API.LockWindowUpdate(HostWindowHWND);
				foreach (EXControlItem item in this)
				{
                    Win32API.SetParent(item.Container.Handle, CommandBarHWND);
					if (item.Visible)
					{
						// For Word, the container is shown through the raw window call while
						// IsChild is temporarily true, and is then reset.
						if (((owner != null) && (owner.HostApp == OBDELIXOfficeHostApp.ohaWord)))
						{
							item.Container.IsChild = true;
                            Win32API.ShowWindow(item.Container.Handle, 4);
							// A position is computed only for items that have no recorded offset
							// yet; SizeChanged clears offsets to force this.
							if(item.OffsetOfCommandBar.IsEmpty)
								item.Container.SetLocation();
							item.Container.IsChild = false;
						}
						else
						{
							Win32API.SetParent(item.Container.Handle, CommandBarHWND);
							item.Container.Show();
							if(item.OffsetOfCommandBar.IsEmpty)
								item.Container.SetLocation();
						}
					}
				}
			}
			catch(Exception ex)
			{
			}
			finally
			{				
				Win32API.LockWindowUpdate(System.IntPtr.Zero);
				locked = false;
			}
		}
		internal void Hide(bool setFocus)
		{
			if(!visible || locked)
				return;
			try
			{				
				visible = false;
				locked = true;
				Win32API.LockWindowUpdate(HostWindowHWND);
				foreach (EXControlItem item in this)
				{
					if(owner != null && owner.HostApp == OBDELIXOfficeHostApp.ohaWord)
					{
						item.Container.IsChild = true;
                        Win32API.ShowWindow(item.Container.Handle, 0);
                        // Reparenting to a zero handle detaches the container from the toolbar
                        // window, in both the Word and the non-Word branch.
                        Win32API.SetParent(item.Container.Handle, System.IntPtr.Zero);
						item.Container.IsChild = false;
					}
					else
					{
						item.Container.Hide();
                        Win32API.SetParent(item.Container.Handle, System.IntPtr.Zero);
					}
				}
			}
			catch
			{
			}
			finally
			{
				Win32API.LockWindowUpdate(System.IntPtr.Zero);
				locked = false;
			}
		}
		internal void HideBeforeDispose()
		{
			// Unlike Hide, this ignores the visible and locked guards and does not lock redraw.
			try
			{
				visible = false;
				foreach (EXControlItem item in this)
				{
					item.Container.Hide();
					Win32API.SetParent(item.Container.Handle, System.IntPtr.Zero);
				}
			}
			catch(Exception ex)
			{
			}	
		}
		internal void SizeChanged()
		{
			try
			{
				Win32API.LockWindowUpdate(HostWindowHWND);
				foreach (EXControlItem item in this)
				{
					// Clearing the offset makes the next positioning pass recompute the item's
					// place.
					item.OffsetOfCommandBar = Point.Empty;
					// Word hosts defer repositioning to the timer; other hosts reposition at once.
					if (((Owner != null) && (Owner.HostApp == OBDELIXOfficeHostApp.ohaWord)))
						SetLocationLater();
					else
						item.Container.SetLocation();
				}
			}
			catch(Exception ex)
			{
			}
			finally
			{
				Win32API.LockWindowUpdate(System.IntPtr.Zero);
			}
		}
		/// <summary>
		/// Walks only the items before the new one, stopping when it reaches it. Each native
		/// control's screen Left and Top are converted to toolbar client coordinates, and the
		/// container is moved only when that point differs from the stored offset.
		/// </summary>
		private void AdjustControlsBefore(EXControlItem item)
		{
			if(Win32API.IsWindowVisible(commandBarHWND))
			{
				for(int i = 0; i < Count; ++i)
				{
					if(this[i] == item) break;
					// The native control object is read from the OBDELIX control's ControlObj
					// property; if it is null, that item is skipped.
					ICommandBarControl controlObj = (ICommandBarControl)this[i].OBDELIXControl.GetType().InvokeMember("ControlObj", BindingFlags.GetProperty, null, this[i].OBDELIXControl, null);
					if(controlObj != null)
					{
						try
						{
                            Win32API.POINT location = new Win32API.POINT(controlObj.Left, controlObj.Top);
							Win32API.ScreenToClient(commandBarHWND, ref location);
							if(this[i].OffsetOfCommandBar != location)
							{
								this[i].OffsetOfCommandBar = location;
								this[i].Container.Location = location;							
							}
						}
						catch(Exception ex)
						{
						}
					}
				}
			}
		}
		#region Internal propertis
		internal OBDELIXAdapterManager Owner { get { return(this.owner); } }
		internal EXCommandBarHook Hook { get { return(this.hook); } }
		internal System.Object CommandBar { get { return(this.commandBar); } }
		internal string CommandBarName { get { return(this.commandBarName); } }
        internal IntPtr HostWindowHWND { get { return (this.hostWindowHWND); } }
		internal IntPtr CommandBarHWND 
		{ 
			get{ return(this.commandBarHWND);} 
			set{this.commandBarHWND = value;} 
		}
		internal bool IsWordMail { get{ return(this.isWordEditor);} }
        internal IntPtr LastFocused
		{ 
			get{ return(this.lastFocused);} 
			set{this.lastFocused = value;} 
		}
        internal IntPtr LastActive
		{ 
			get{ return(this.lastActive);} 
			set{this.lastActive = value;} 
		}
		internal bool NeedSetFocus
		{ 
			get{ return(this.needSetFocus);} 
			set{this.needSetFocus = value;} 
		}
		#endregion
	}
	/// <summary>
	/// Pairs one OBDELIX control with its native toolbar control and its container window, and belongs
	/// to exactly one EXCommandBarItem list.
	/// </summary>
	internal class EXControlItem : IDisposable
	{
		private bool disposed;
		private object control;
		private EXCommandBarItem owner;
		private MsoCommandBarShadow3 container;
		private System.Drawing.Point offsetOfCommandBar;
		private System.Drawing.Size size;
		private ICommandBarControl controlObj;
		#region internal properties
		internal System.Object OBDELIXControl { get { return(this.control); } }
		internal ICommandBarControl ControlObj 
		{ get { return (controlObj); } }
		internal EXCommandBarItem Owner { get { return(this.owner); } }
		internal MsoCommandBarShadow3 Container { get { return(this.container); } }
		internal System.Drawing.Point OffsetOfCommandBar
		{
			get{return(this.offsetOfCommandBar);}
			set{this.offsetOfCommandBar = value;}
		}
		internal System.Drawing.Size Size
		{
			get{return(this.size);}
			set{this.size = value;}
		}
		/// <summary>
		/// Reads the control's Visible property by reflection; any failure counts as visible, so
		/// controls that cannot be queried are still shown.
		/// </summary>
		internal bool Visible
		{ 
			get
			{
				bool visible = true;
				try{visible = (bool)this.control.GetType().InvokeMember("Visible", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, this.control, null);}
				catch{visible = true;}
				return(visible);
			} 
		}
		#endregion
		internal EXControlItem (EXCommandBarItem owner, System.Object control)
		{
			this.disposed = false;
			this.owner = owner;
			this.control = control;

			// The control's tag is the key used to find the matching native control in the
			// toolbar.
			object tag = control.GetType().InvokeMember("ControlTag",BindingFlags.GetProperty, null, control, null);
			try
			{
				ICommandBar parent = (ICommandBar)owner.CommandBar.GetType().InvokeMember("CommandBarObj", BindingFlags.GetProperty, null, owner.CommandBar, null);
				// FindControl searches the toolbar recursively for a control with this tag; if the
				// lookup throws, controlObj stays null.
				controlObj = parent.FindControl(Type.Missing, Type.Missing, tag, Type.Missing, true);
			}
			catch(Exception ex){}
			this.offsetOfCommandBar = Point.Empty;
			this.size = Size.Empty;
			// The container is created last, once the owner, control and native control fields are
			// set.
			this.container = new MsoCommandBarShadow3(this);
		}
		~EXControlItem()
		{
			if(this.controlObj != null)
				Marshal.ReleaseComObject(this.controlObj);
			Dispose();
		}
		public void Dispose()
		{			
			if(!disposed)
			{
				disposed = true;
				// Removing from the owner first is what lets EXCommandBarItem.Clear loop until its
				// list is empty.
				owner.Remove(this);
				if(container != null)
					container.Dispose();
				owner = null;
				control = null;
			}
			GC.SuppressFinalize(this);
		}
	}
}
