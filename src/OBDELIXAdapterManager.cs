/*
 * Keeps one shared manager that maps each pair of host window and Office toolbar window to an
 * EXCommandBarItem holding the .NET controls placed on that toolbar. Initialize creates the
 * instance once and counts callers, and DisposeControlAdapter counts down and disposes the manager
 * at zero. CreateInstance finds or adds the Office button through late-bound COM calls, then
 * CreateNETControl works out the toolbar's window handle and registers the control under an item.
 * That handle comes from accessibility, from enumerating the thread's windows by toolbar name, or
 * later from PowerPoint's CommandBars events. The explorer and inspector event handlers record the
 * active window handles, attach window hooks, show or hide items, and dispose items whose window
 * closes.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using Accessibility;

namespace ObroVik.ToolbarControls
{
	internal partial class OBDELIXAdapterManager : CollectionBase, IDisposable
	{
		private bool disposed = false;
        private OBDELIXOfficeHostApp hostApp;
        private Object addinModule;
        /// <summary>
        /// Shared result slot for the enumeration callbacks. Callers set _commandBarName and zero
        /// this field before enumerating, and the callback writes the first matching handle here.
        /// </summary>
        private IntPtr hwndCommandBar = IntPtr.Zero;
        private String _commandBarName = String.Empty;
        private IntPtr activeWindow = IntPtr.Zero;
        /// <summary>
        /// Handles of the last activated explorer and inspector windows. CreateNETControl and
        /// GetActiveInstance use them to choose which window to search.
        /// </summary>
        private IntPtr activeExplorer = IntPtr.Zero;
        private IntPtr activeInspector = IntPtr.Zero;
        /// <summary>
        /// The single shared instance. Dispose resets it to null, so the next Initialize builds a
        /// new one.
        /// </summary>
        private static OBDELIXAdapterManager manager = null;
        /// <summary>
        /// Raised by each Initialize call and lowered by DisposeControlAdapter when the owner has a
        /// Control. The manager disposes itself when it reaches zero.
        /// </summary>
        private int counter = 0;
        /// <summary>
        /// Set by NewInspector. Until it is set, InspectorActivate leaves hidden items hidden.
        /// </summary>
        private bool firstInspectorCreated = false;

        /// <summary>
        /// Gates adding control items to toolbar items. It starts false only for ohaOutlook and
        /// becomes true once an explorer or inspector exists.
        /// </summary>
        private bool allowCreation;
        /// <summary>
        /// Pending ohaPowerPoint controls and the CommandBars event sink. CreateNETControl creates
        /// both lazily, and AddPPTControls disposes and clears them.
        /// </summary>
        internal PPTControls pptControls;
        private CommandBarsEvents pptEvents;
        private Hooks hooks;
        internal WndProcHook wndProcHook;
		/// <summary>
		/// Names passed to RegisterWindowMessage. The same string yields the same message id each
		/// time it is registered in the session, so re-creating the manager keeps the ids stable.
		/// </summary>
		private static String WM_DELETE_PROC_IN_HOOKS_CHAIN = "WM_DELETE_PROC_IN_HOOKS_CHAIN";
		internal static uint msgDeletedProcInHooksChain = 0;

        private static String WM_WIN_PROC_IS_OBDELIX_WIN_PROC = "WM_WIN_PROC_IS_OBDELIX_WIN_PROC";
        internal static uint msgWinProcIsOBDELIXWinProc = 0;
        internal static int IsOBDELIXWinProc = 146; /*0x92*/
        /// <summary>
        /// Cached host version string. It stays empty until a read succeeds.
        /// </summary>
        private String hostVersion = String.Empty;
		
		/// <summary>
		/// Private, so the only way to create the instance is through Initialize.
		/// </summary>
		private OBDELIXAdapterManager(OBDELIXOfficeHostApp hostApp, Object addinModule) : base()
		{
            this.hostApp = hostApp;
            this.addinModule = addinModule;
            // An ohaOutlook host starts with creation blocked until an explorer or inspector is
            // seen.
            this.allowCreation = (this.hostApp != OBDELIXOfficeHostApp.ohaOutlook);
			msgDeletedProcInHooksChain = Win32API.RegisterWindowMessage(WM_DELETE_PROC_IN_HOOKS_CHAIN);
            msgWinProcIsOBDELIXWinProc = Win32API.RegisterWindowMessage(OBDELIXAdapterManager.WM_WIN_PROC_IS_OBDELIX_WIN_PROC);
			hooks = new Hooks(this);
            this.wndProcHook = new WndProcHook();
		}
		~OBDELIXAdapterManager()
		{
			Dispose();
		}
		#region IDisposable Members

		/// <summary>
		/// Disposes the hooks, every toolbar item and the window procedure hook once. Later calls
		/// only suppress finalization.
		/// </summary>
		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;
				hooks.Dispose();
				// This calls the private Clear below, which disposes items rather than just
				// emptying the list.
				Clear();
				manager = null;
                if (this.wndProcHook != null)
					this.wndProcHook.Dispose();
			}
			GC.SuppressFinalize(this);
		}
		
		#endregion	

		/// <summary>
		/// Every call increments counter, the first one included. For example, two calls give
		/// counter 2, and the manager is disposed only after two DisposeControlAdapter calls whose
		/// owners have a Control.
		/// </summary>
		internal static void Initialize(OBDELIXOfficeHostApp hostApp, Object addinModule)
		{
			if (manager == null)
                manager = new OBDELIXAdapterManager(hostApp, addinModule);	
			manager.counter++;
		}
        internal static OBDELIXAdapterManager Manager
        {
            get
            {
                return manager;
            }
        }
        /// <summary>
        /// Disposes the EXControlItem for the adapter's owner in every toolbar item of
        /// adapter.Manager. It then counts down only when the owner's Control property, read by
        /// reflection, is a non-null Control.
        /// </summary>
        internal void DisposeControlAdapter(OBDELIXControlAdapter adapter)
        {
            if (adapter.Owner != null)
            {
                EXControlItem ci = null;
                foreach (EXCommandBarItem item in adapter.Manager)
                {
                    ci = item.IndexOf(adapter.Owner);
                    if (ci != null)
                        ci.Dispose();
                }
                if (adapter.Owner.GetType().InvokeMember(
                    "Control", BindingFlags.GetProperty, null, adapter.Owner, new object[] { }) as Control != null)
                {
                    if (--this.counter == 0)
                        this.Dispose();
                }
            }
        }
        /// <summary>
        /// Typed indexer over the underlying list. An index outside 0..Count-1 throws.
        /// </summary>
        internal EXCommandBarItem this[int index]  
        {
            get 
            {
                return (EXCommandBarItem)List[index];
            }
        }
        internal EXCommandBarItem Items(int index)
        {
            return this[index];
        }
		/// <summary>
		/// Removes the object only when the list contains it.
		/// </summary>
		internal void Remove(Object control)
		{
			if (this.List.IndexOf(control) != -1)
                this.List.Remove(control);
		}
        /// <summary>
        /// Disposes the front item until the list is empty. The loop ends only if each item's
        /// Dispose removes that item from this list.
        /// </summary>
        private void Clear()
		{
			while (this.List.Count > 0)
				this[0].Dispose();	
		}
        /// <summary>
        /// Returns the first item whose CommandBar equals the given object, or null. The other
        /// IndexOf overloads follow the same first-match-or-null rule with different keys.
        /// </summary>
        internal EXCommandBarItem IndexOf(Object obdelixCommandBar)
        {
            foreach (EXCommandBarItem item in this)
                if (item.CommandBar == obdelixCommandBar)
                    return item;
            return null;
        }
        /// <summary>
        /// Both the host window handle and the toolbar window handle must match.
        /// </summary>
        internal EXCommandBarItem IndexOf(IntPtr hostWindowHWND, IntPtr commandBarHWND)
		{
			foreach (EXCommandBarItem item in this)
				if ((item.HostWindowHWND == hostWindowHWND) &&
					(item.CommandBarHWND == commandBarHWND))
					return item;
			return null;
		}
		internal EXCommandBarItem IndexOf(String obdelixCommandBarName)
        {
            foreach (EXCommandBarItem item in this)
                if (item.CommandBarName == obdelixCommandBarName)
                    return item;
            return null;
        }
        /// <summary>
        /// Matches by host window and toolbar name. GetActiveInstance uses this overload for the
        /// ohaOutlook host, and CreateNETControl uses it for explorer toolbars whose window was not
        /// found.
        /// </summary>
        internal EXCommandBarItem IndexOf(IntPtr hostWindowHWND, String obdelixCommandBarName)
		{
			foreach (EXCommandBarItem item in this)
				if ((item.HostWindowHWND == hostWindowHWND) && 
					(item.CommandBarName == obdelixCommandBarName))
					return item;
			return null;
		}
		internal EXCommandBarItem IndexOf(IntPtr commandBarHWND)
		{
			foreach (EXCommandBarItem item in this)
				if (item.CommandBarHWND == commandBarHWND)
					return item;
			return null;
		}
        /// <summary>
        /// Returns the .NET control instance created for this control in the currently relevant
        /// window, or null. Any exception along the way also yields null.
        /// </summary>
        internal System.Windows.Forms.Control GetActiveInstance(Object control)
        {
            try
            {
                if (this.hostApp == OBDELIXOfficeHostApp.ohaOutlook)
                {
                    Object cmdBar = this.GetCommandBar(control);
                    String cmdBarName = cmdBar.GetType().InvokeMember(
                        "CommandBarName", BindingFlags.GetProperty, null, cmdBar, new Object[]{}) as String;
                    // Inspector toolbars are looked up under activeInspector and all other
                    // toolbars under activeExplorer, together with the toolbar name read by
                    // reflection.
                    EXCommandBarItem item = this.IndexOf(
                        (cmdBar.GetType().Name == "OBDELIXOlInspectorCommandBar")
                        ? this.activeInspector : this.activeExplorer, cmdBarName);
                    if (item != null)
                    {
                        EXControlItem i = item.IndexOf(control);
						if (i != null)
							return i.Container.Instance;
                    }
                }
                else
                {
                    EXCommandBarItem item = null;
                    if (this.hostApp == OBDELIXOfficeHostApp.ohaWord)
                    {
                        // For ohaWord, the toolbar is found by its window handle from
                        // accessibility. A zero handle leaves item null.
                        IntPtr cmdBarHandle = this.GetCommandBarHandle(control);
                        if (cmdBarHandle != IntPtr.Zero)
                            item = this.IndexOf(cmdBarHandle);
                    }
                    else
                        item = this.IndexOf(this.GetCommandBar(control));
                    if (item != null)
                    {
                        EXControlItem i = item.IndexOf(control);
                        if (i != null)
                            return i.Container.Instance;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Makes sure the Office button for the control exists and tries to attach the .NET control
        /// to it. Returns the Office control, or null when the host check fails or anything throws.
        /// </summary>
        internal Object CreateInstance(Object control, OBDELIXControlAdapter adapter)
		{
			ICommandBarControl msoControl;
            try
            {
                try
                {
                    Object application = this.addinModule.GetType().InvokeMember(
                        "HostApplication", BindingFlags.GetProperty, null, this.addinModule, new Object[] { });
                    if (application != null)
                    {
                        String hostVer = (String)application.GetType().InvokeMember(
                            "Version", BindingFlags.GetProperty, null, application, new Object[] { });
                        // When the host version begins with "12.", only an ohaOutlook toolbar
                        // whose parent reports Class 34 goes on. Every other case returns null
                        // before any button is created.
                        if ((hostVer != null) && (hostVer != String.Empty) && (hostVer.StartsWith("12.")))
                        {
                            if ((this.HostApp == OBDELIXOfficeHostApp.ohaOutlook))
                            {
                                Object cmdBar = this.GetCommandBar(control);
                                ICommandBar msoCmdBar = (ICommandBar)cmdBar.GetType().InvokeMember(
                                    "CommandBarObj", BindingFlags.GetProperty, null, cmdBar, new Object[] { });
                                if (msoCmdBar != null)
                                {
                                    if ((int)msoCmdBar.Parent.GetType().InvokeMember(
                                        "Class", BindingFlags.GetProperty, null, msoCmdBar.Parent, new Object[] { }) != 34)
                                        return null;
                                }
                                else
                                    return null;
                            }
                            else
                                return null;
                        }
                    }
                }
                catch
                {
                    return null;
                }
                // Raises controlNeeded before the button is made, so the handler runs while
                // nothing exists yet.
                if (adapter.controlNeeded != null)
                    adapter.controlNeeded(adapter, EventArgs.Empty);
                msoControl = this.CreateMSOControl(control);
                if (msoControl != null)
                {
                    // While creation is blocked for ohaOutlook, it is unblocked when there is at
                    // least one inspector or one explorer. For example, 0 inspectors and 2
                    // explorers gives true.
                    if (this.hostApp == OBDELIXOfficeHostApp.ohaOutlook && !allowCreation)
                    {
                        Object explorers = null, inspectors = null;
                        try
                        {
                            Object application = this.addinModule.GetType().InvokeMember(
                                "HostApplication", BindingFlags.GetProperty, null, this.addinModule, new Object[] { });
                            inspectors = application.GetType().InvokeMember(
                                "Inspectors", BindingFlags.GetProperty, null, application, new Object[] { });
                            explorers = application.GetType().InvokeMember(
                                "Explorers", BindingFlags.GetProperty, null, application, new Object[] { });
                        }
                        catch (Exception)
                        {
                        }

                        if (inspectors != null)
                        {
                            try
                            {
                                int cnt = Convert.ToInt32(inspectors.GetType().InvokeMember(
                                    "Count", BindingFlags.GetProperty, null, inspectors, new Object[] { }));
                                allowCreation = (cnt > 0);
                            }
                            finally
                            {
                                // Released in finally. If Count throws, the exception still
                                // reaches the outer catch and null is returned.
                                Marshal.ReleaseComObject(inspectors);
                            }
                        }
                        if (explorers != null)
                        {
                            try
                            {
                                if (Convert.ToInt32(explorers.GetType().InvokeMember(
                                    "Count", BindingFlags.GetProperty, null, explorers, new Object[] { })) > 0)
                                    allowCreation = true;
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(explorers);
                            }
                        }
                    }
                    // The result of CreateNETControl is ignored, so the Office control is returned
                    // even when no .NET control was attached.
                    this.CreateNETControl(control, msoControl);
                }
                return msoControl;
            }
            catch (Exception) { return null; }		
		}
        internal void NewExplorer(Object dispObj, Object control)
        {
            this.allowCreation = true;
        }
        /// <summary>
        /// Reads the explorer's window through IOleWindow and stores it. It adds a HostWindowHook
        /// for that handle only when hooks has none.
        /// </summary>
        internal void ExplorerActivate(Object dispObj, Object control)
        {
            if (dispObj == null)
                return;
            if (dispObj is IOleWindow)
            {
                (dispObj as IOleWindow).GetWindow(out this.activeExplorer);
                if (this.activeExplorer != IntPtr.Zero)
                {
                    this.allowCreation = true;
                    if (this.hooks.IndexOf(this.activeExplorer) == null)
                        new HostWindowHook(this.activeExplorer, this.hooks);
                }
            }
        }
        /// <summary>
        /// Disposes every item hosted by the closing explorer window, then its window hook. Nothing
        /// happens when there are no items.
        /// </summary>
        internal void ExplorerClose(Object dispObj, Object control)
        {
            if ((dispObj == null) || (this.Count == 0))
                return;
            if (dispObj is IOleWindow)
            {
                IOleWindow win = (dispObj as IOleWindow);
                IntPtr hwnd;
                win.GetWindow(out hwnd);
                if (hwnd != IntPtr.Zero)
                {
                    // Walks backward so the indexes still valid stay correct while disposing
                    // removes items.
                    for (int i = this.Count - 1; i >= 0; i--)
					{
						if (this[i].HostWindowHWND == hwnd)
						{
							this[i].HideBeforeDispose();
							this[i].Dispose();
						}
					}
                    HostWindowHook hook = (HostWindowHook)hooks.IndexOf(hwnd);
					if (hook != null)
					    hook.Dispose();
                }
            }
        }
        /// <summary>
        /// An IOleWindow only updates activeInspector. Any other object hides every WordMail item.
        /// </summary>
        internal void NewInspector(Object dispObj, Object control)
		{
            this.allowCreation = true;
            this.firstInspectorCreated = true;
			if (dispObj == null)
				return;
			if (dispObj is IOleWindow)
			{
				(dispObj as IOleWindow).GetWindow(out this.activeInspector);
				return;
			}
			if (this.Count == 0)
				return;
			foreach (EXCommandBarItem item in this)
				if (item.IsWordMail)
					item.Hide(false); 
		}
        /// <summary>
        /// For an IOleWindow, re-shows the hidden items of that inspector window, but only after
        /// NewInspector has run. Otherwise it uses the foreground window to decide which WordMail
        /// items to show.
        /// </summary>
        internal void InspectorActivate(Object dispObj, Object control)
        {
            if (dispObj == null)
                return;
            if (dispObj is IOleWindow)
            {
                (dispObj as IOleWindow).GetWindow(out this.activeInspector);
                if (this.activeInspector != IntPtr.Zero)
                {
                    foreach (EXCommandBarItem item in this)
                    {
                        if (((item.HostWindowHWND == this.activeInspector) &&
                            (item.Hook.Hidden)))
                        {
                            if (this.firstInspectorCreated)
                            {
                                item.Hook.Hidden = false;
                                item.Show();
                            }
                        }
                    }
                }
            }
            else
            {
				IntPtr hwndFore = Win32API.GetForegroundWindow();
                foreach (EXCommandBarItem item in this)
                {
                    if (item.IsWordMail)
                    {
                        // A WordMail item is shown when the foreground window is its host, a child
                        // of its host, or a window it already tracks. The foreground window then
                        // becomes activeInspector, and every other WordMail item is hidden.
                        if ((item.HostWindowHWND == hwndFore) ||
							Win32API.IsChild(item.HostWindowHWND, hwndFore) ||
							item.IndexOf(hwndFore) != null)
                        {
                            this.activeInspector = hwndFore;
                            item.Show();
                        }
                        else
                            item.Hide(false);
                    }
                }
            }
        }
        /// <summary>
        /// Disposes the items and hook of the closing inspector window.
        /// </summary>
        internal void InspectorClose(Object dispObj, Object control)
        {
            if ((dispObj == null) || (this.Count == 0))
                return;
            if (dispObj is IOleWindow)
            {
                IOleWindow win = (dispObj as IOleWindow);
                IntPtr hwnd;
                win.GetWindow(out hwnd);
                if (hwnd != IntPtr.Zero)
                {
					bool needSetFocus = false;
                    for (int i = this.Count - 1; i >= 0; i--)
                    {
						if (this[i].HostWindowHWND == hwnd)
						{
							if (!needSetFocus)
								needSetFocus = this[i].NeedSetFocus;
							this[i].HideBeforeDispose();
							this[i].Dispose();
						}
                    }
                    HostWindowHook hook = (HostWindowHook)hooks.IndexOf(hwnd);
					if (hook != null)
						hook.Dispose();
					// If any disposed item reported NeedSetFocus and this thread has no active
					// window left, activation moves to the host application's ActiveWindow.
					if (needSetFocus && Win32API.GetActiveWindow() == IntPtr.Zero)
					{
						IntPtr hwndActive = this.GetOutlookActiveWindow(dispObj);
						if (hwndActive != IntPtr.Zero)
						{
                            Win32API.SetActiveWindow(hwndActive);
						}
					}
                }
            }
            else
            {
                // Without an IOleWindow there is no handle, so WordMail items whose host window is
                // no longer visible are disposed along with their hooks.
                for (int i = this.Count - 1; i >= 0; i--)
					if (!Win32API.IsWindowVisible(this[i].HostWindowHWND) && this[i].IsWordMail)
					{
						IntPtr hwnd = this[i].HostWindowHWND;
						this[i].Hide(false);
						this[i].Dispose();
                        HostWindowHook hook = (HostWindowHook)hooks.IndexOf(hwnd);
						if (hook != null)
						    hook.Dispose();
					}
            }
        }
		
        /// <summary>
        /// Reads the control's settings by reflection. It reuses a button that has the control's
        /// tag anywhere on the toolbar, or else adds a new disabled button sized to fit the .NET
        /// control. Returns null if adding fails.
        /// </summary>
        private ICommandBarControl CreateMSOControl(Object control)
		{
            bool controlVisible = true;
            try
            {
                // A control without a readable Visible property is treated as visible.
                controlVisible = (bool)control.GetType().InvokeMember("Visible", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, control, new Object[] { });
            }
            catch
            {
                controlVisible = true;
            }
            ICommandBarControl resultMSOControl = null;
            Object cmdBar = this.GetCommandBar(control);
            ICommandBar msoCmdBar = (ICommandBar)cmdBar.GetType().InvokeMember(
                "CommandBarObj", BindingFlags.GetProperty, null, cmdBar, new Object[]{});
            String controlTag = (String)control.GetType().InvokeMember(
                "ControlTag", BindingFlags.GetProperty, null, control, new Object[]{});
            Object isTemporary = control.GetType().InvokeMember(
                "Temporary", BindingFlags.GetProperty, null, control, new Object[]{});
            Object parameter = control.GetType().InvokeMember(
                "Parameter", BindingFlags.GetProperty, null, control, new Object[]{});
            bool beginGroup = (bool)control.GetType().InvokeMember(
                "BeginGroup", BindingFlags.GetProperty, null, control, new Object[]{});
            Control ctrl = (Control)control.GetType().InvokeMember(
                "Control", BindingFlags.GetProperty, null, control, new Object[]{});
			// With the last argument true the search also covers nested controls. A button found
			// this way is returned as is, and its size and the toolbar protection are left
			// untouched.
			resultMSOControl = msoCmdBar.FindControl(
                MsoControlType.msoControlButton, null, controlTag, Type.Missing, true);
            if (resultMSOControl == null)
            {
                try
                {
                    resultMSOControl = msoCmdBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing,
                        parameter, Type.Missing, isTemporary);
                    resultMSOControl.Tag = controlTag;
                    resultMSOControl.BeginGroup = beginGroup;
                    resultMSOControl.Visible = controlVisible;
                    resultMSOControl.Enabled = false;
                    // On a vertical toolbar the .NET control's width is compared with the button
                    // height, and its height with the button width. For example, a 100x22 control
                    // makes the button at least 100 high and 22 wide.
                    if ((msoCmdBar.Position == msoBarPosition.msoBarLeft) ||
                        (msoCmdBar.Position == msoBarPosition.msoBarRight))
                    {
                        int height = resultMSOControl.Height, width = resultMSOControl.Width;
						if (height < ctrl.Width)
							resultMSOControl.Height = ctrl.Width;
						if (width < ctrl.Height)
							resultMSOControl.Width = ctrl.Height;
                    }
                    else
                    {
                        if (resultMSOControl.Height < ctrl.Height)
                            resultMSOControl.Height = ctrl.Height;
						if (resultMSOControl.Width < ctrl.Width)
							resultMSOControl.Width = ctrl.Width;
                    }
                    // This is true only when the host is ohaOutlook but the application name lacks
                    // OUTLOOK. In every other case the ternary adds msoBarNoCustomize again, which
                    // is already set, so the protection stays NoCustomize, NoResize and
                    // NoChangeDock.
                    bool isNotOutlook = false;
                    if (this.hostApp == OBDELIXOfficeHostApp.ohaOutlook)
                        isNotOutlook = ((String)resultMSOControl.Application.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, resultMSOControl.Application, new Object[] { })).ToUpper().IndexOf("OUTLOOK") == -1;
                    msoBarProtection protection = msoBarProtection.msoBarNoCustomize |
                        msoBarProtection.msoBarNoResize | msoBarProtection.msoBarNoChangeDock |
                        ((isNotOutlook) ? msoBarProtection.msoBarNoChangeVisible :
                                msoBarProtection.msoBarNoCustomize);
                    // The toolbar is written only when its protection differs.
                    if (msoCmdBar.Protection != protection)
                        msoCmdBar.Protection = protection;
                }
                catch
                {
                    return null;
                }
            }
            // The version is cached from the first button obtained, except for ohaPowerPoint. A
            // failure leaves it empty.
            if ((resultMSOControl != null) && (this.hostVersion == String.Empty))
                if (this.hostApp != OBDELIXOfficeHostApp.ohaPowerPoint)
                    try
                    {
                        this.hostVersion = (String)resultMSOControl.Application.GetType().InvokeMember("Version", 
                            BindingFlags.GetProperty, null, resultMSOControl.Application, new Object[] { });
                    }
                    catch
                    {
                    }
			return resultMSOControl;
		}
        /// <summary>
        /// Called for each top-level window of the thread. It stops the enumeration by returning
        /// false once a window of class MSOCOMMANDBAR whose title equals _commandBarName is stored
        /// in hwndCommandBar. Non-matching windows with children have their descendants searched,
        /// and a hit there also stops the enumeration.
        /// </summary>
        private bool EnumThreadWindowsCallback(IntPtr hwnd, int lParam)
        {
            // Buffers hold 260 characters, so a longer title is cut short and cannot match a
            // toolbar name of that length.
            StringBuilder className = new StringBuilder(260);
            StringBuilder title = new StringBuilder(260);
            Win32API.GetClassName(hwnd, className, 260);
            Win32API.GetWindowText(hwnd, title, 260);
            if ((className.ToString().ToUpper() == "MSOCOMMANDBAR") &&
                (title.ToString() == _commandBarName))
            {
                // With lParam 1 a match counts only when the window is hidden and no item tracks
                // it yet. With any other value the first match is taken.
                if (lParam == 1) // Outlook
                {
                    if (!Win32API.IsWindowVisible(hwnd) && this.IndexOf(hwnd) == null)
                    {
                        hwndCommandBar = hwnd;
                        return false;
                    }
                }
                else
                {
                    hwndCommandBar = hwnd;
                    return false;
                }
            }
            else
            {
                if (Win32API.GetWindow(hwnd, (uint)Win32API.GW.GW_CHILD) != IntPtr.Zero)
                {
                    Win32API.EnumChildWindows(hwnd, new Win32API.EnumChildWindowsDelegate(
                        EnumChildWindowsCallback), lParam);
                    if (hwndCommandBar != IntPtr.Zero)
                        return false;
                }
            }


            return true;
        }
        /// <summary>
        /// Applies the same matching rule as the thread callback but does not descend itself, since
        /// EnumChildWindows already visits every descendant.
        /// </summary>
        private bool EnumChildWindowsCallback(IntPtr hwnd, int lParam)
        {
            StringBuilder className = new StringBuilder(260);
            StringBuilder title = new StringBuilder(260);
            Win32API.GetClassName(hwnd, className, 260);
            Win32API.GetWindowText(hwnd, title, 260);
            if ((className.ToString().ToUpper() == "MSOCOMMANDBAR") &&
                (title.ToString() == _commandBarName))
            {
                if (lParam == 1) // Outlook
                {
                    if (!Win32API.IsWindowVisible(hwnd) && this.IndexOf(hwnd) == null)
                    {
                        hwndCommandBar = hwnd;
                        return false;
                    }
                }
                else
                {
                    hwndCommandBar = hwnd;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Searches the thread's windows and their children for the toolbar window of that name.
        /// </summary>
        internal IntPtr FindCommandBarWindow(String commandBarName)
        {
            // Returns IntPtr.Zero when nothing matches. It uses the same shared fields as
            // CreateNETControl, so the two must not overlap.
            this.hwndCommandBar = IntPtr.Zero;
            this._commandBarName = commandBarName;
            Win32API.EnumThreadWindows(Win32API.GetCurrentThreadId(),
                                       new Win32API.EnumThreadWindowsDelegate(EnumThreadWindowsCallback), 0);
            return this.hwndCommandBar;
        }
        /// <summary>
        /// Replays the queued ohaPowerPoint controls through CreateNETControl, then drops the queue
        /// and the event sink. Both must be set, as CreateNETControl leaves them when it defers a
        /// control.
        /// </summary>
        internal void AddPPTControls()
        {
            for (int i = 0; i < this.pptControls.Count; i++)
            {
                this.CreateNETControl(pptControls[i].control, pptControls[i].msoControl);
            }
            this.pptControls.Dispose();
            this.pptControls = null;
            this.pptEvents.Dispose();
            this.pptEvents = null;
        }
		/// <summary>
		/// Reentrancy guard. A nested CreateNETControl call while one runs returns false at once,
		/// and finally resets it even after an early return.
		/// </summary>
		internal bool adding;
        /// <summary>
        /// Finds the Office toolbar's window handle and its top-level host window, then registers
        /// the control under the matching item, creating the item if needed. Returns true only when
        /// a new control item was added.
        /// </summary>
        private bool CreateNETControl(Object control, ICommandBarControl msoControl)
        {
			if (adding)
				return false;
			try
            {
				adding = true;
                //	getting command bar handle
                IntPtr msoCmdBarHandle = IntPtr.Zero;
                Win32API.WindowFromAccessibleObject((IAccessible)msoControl.Parent, ref msoCmdBarHandle);
                //	MS Office 2003 when the toolbar is floating sometimes WindowFromAccessibleObject() returns zero
                if (msoCmdBarHandle == IntPtr.Zero)
                {
                    // A hidden toolbar is found by name among all of the thread's windows.
                    if (!msoControl.Parent.Visible)
                    {
                        this.hwndCommandBar = IntPtr.Zero;
                        this._commandBarName = msoControl.Parent.Name;
						Win32API.EnumThreadWindows(Win32API.GetCurrentThreadId(),
												   new Win32API.EnumThreadWindowsDelegate(EnumThreadWindowsCallback), 0);
                        msoCmdBarHandle = this.hwndCommandBar;
                    }
                    else
                    {
                        Object cmdBar = this.GetCommandBar(control);
                        if (this.hostApp == OBDELIXOfficeHostApp.ohaPowerPoint)
                        {
                            this.hwndCommandBar = IntPtr.Zero;
                            this._commandBarName = msoControl.Parent.Name;
                            Win32API.EnumThreadWindows(Win32API.GetCurrentThreadId(),
                                                       new Win32API.EnumThreadWindowsDelegate(EnumThreadWindowsCallback), 0);
                            // If the ohaPowerPoint toolbar window does not exist yet, the control
                            // is queued and a CommandBars event sink is connected once. The handle
                            // stays zero, so this call returns false.
                            if (this.hwndCommandBar == IntPtr.Zero)
                            {
                                if (this.pptControls == null)
                                    this.pptControls = new PPTControls();
                                this.pptControls.Add(this._commandBarName, control, msoControl);
                                if (this.pptEvents == null)
                                {
                                    Object application = this.addinModule.GetType().InvokeMember(
                                        "HostApplication", BindingFlags.GetProperty, null, this.addinModule, new Object[] { });
                                    Object cmdBars = application.GetType().InvokeMember(
                                        "CommandBars", BindingFlags.GetProperty, null, application, new Object[] { });
                                    if (cmdBars != null)
                                        try
                                        {
                                            this.pptEvents = new CommandBarsEvents(this);
                                            this.pptEvents.ConnectTo(cmdBars);
                                        }
                                        finally
                                        {
                                            Marshal.ReleaseComObject(cmdBars);
                                        }
                                }
                            }
                            else
                                msoCmdBarHandle = this.hwndCommandBar;
                        }
                        else
                            if (cmdBar.GetType().Name != "OBDELIXOlInspectorCommandBar")
                            {
                                this.hwndCommandBar = IntPtr.Zero;
                                this._commandBarName = msoControl.Parent.Name;
                                Win32API.EnumChildWindows(this.activeExplorer, 
                                    new Win32API.EnumChildWindowsDelegate(EnumChildWindowsCallback), 1);
                                msoCmdBarHandle = this.hwndCommandBar;
                                if (this.hwndCommandBar == IntPtr.Zero)
                                {
                                    EXCommandBarItem item = this.IndexOf(this.activeExplorer,
                                        msoControl.Parent.Name);
                                    if (item == null)
                                        item = this.AddCommandBarItem(cmdBar, this.activeExplorer, IntPtr.Zero);
                                    if (this.allowCreation)
                                        if (item.IndexOf(control) == null)
                                        {
                                            item.AddControlItem(control);
                                            return true;
                                        }
                                }
                            }
                            else
                                if (cmdBar.GetType().Name == "OBDELIXOlInspectorCommandBar")
                                {
                                    this.hwndCommandBar = IntPtr.Zero;
                                    this._commandBarName = msoControl.Parent.Name;
                                    Win32API.EnumChildWindows(this.activeInspector,
                                        new Win32API.EnumChildWindowsDelegate(this.EnumChildWindowsCallback), 0);
                                    msoCmdBarHandle = this.hwndCommandBar;
                                }
                                else
                                    return false;
                    }
                }

                // GetAppHandle returns zero for a zero handle, so an unresolved toolbar skips
                // registration and the method returns false.
                IntPtr msoHostHandle = this.GetAppHandle(msoCmdBarHandle);
                if (msoCmdBarHandle != IntPtr.Zero && msoHostHandle != IntPtr.Zero)
                {
                    //	getting OBDELIXCommandBar owner
                    Object cmdBar = this.GetCommandBar(control);
                    if (cmdBar != null)
                        if (this.allowCreation)
                        {
                            // getting OBDELIXCommandBarItem
                            EXCommandBarItem item = this.GetCommandBarItem(msoControl.Parent.Name,
                                msoHostHandle, msoCmdBarHandle);
                            if (item == null)
                                item = this.AddCommandBarItem(cmdBar, msoHostHandle, msoCmdBarHandle); // Add CommandBarItem
                            // adding control help structure    
                            if (item.IndexOf(control) == null)
                            {
                                item.AddControlItem(control);
                                return true;
                            }
                        }
                }
            }
            catch (Exception) { }
			finally
			{
				adding = false;
			}
			return false;
		}
        /// <summary>
        /// Reads dispObj.Application.ActiveWindow and returns its window handle through IOleWindow.
        /// It releases the COM objects it obtains and returns IntPtr.Zero on any failure or
        /// non-window result.
        /// </summary>
        private IntPtr GetOutlookActiveWindow(Object dispObj)
        {
            try
            {
                if (dispObj == null)
                    return IntPtr.Zero;
                Object application = dispObj.GetType().InvokeMember("Application", BindingFlags.GetProperty, null, dispObj, new Object[] { });
                if (application != null)
                {
                    try
                    {
                        Object window = application.GetType().InvokeMember("ActiveWindow", BindingFlags.GetProperty, null, application, new Object[] { });
                        if (window != null)
                        {
                            try
                            {
                                if (window is IOleWindow)
                                {
                                    IOleWindow win = (window as IOleWindow);
                                    IntPtr hwnd;
                                    win.GetWindow(out hwnd);
                                    return hwnd;
                                }
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(window);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(application);
                    }
                }
                return IntPtr.Zero;
            }
            catch
            {
                return IntPtr.Zero;
            }
        }
        /// <summary>
        /// The toolbar owner is reached through control.Collection.Owner by reflection. A missing
        /// property throws, and callers catch that.
        /// </summary>
        private Object GetCommandBar(Object control)
        {
            Object controls = control.GetType().InvokeMember(
                "Collection", BindingFlags.GetProperty, null, control, new Object[]{});
            return controls.GetType().InvokeMember(
                "Owner", BindingFlags.GetProperty, null, controls, new Object[]{});
        }
	    /// <summary>
	    /// Returns the handle written by WindowFromAccessibleObject for the toolbar's
	    /// CommandBarObj, which starts as zero.
	    /// </summary>
	    private IntPtr GetCommandBarHandle(Object control)
        {
            IntPtr hWnd = new IntPtr();
	        Object cmdBar = this.GetCommandBar(control);
			Win32API.WindowFromAccessibleObject((IAccessible)cmdBar.GetType().InvokeMember(
				"CommandBarObj", BindingFlags.GetProperty, null, cmdBar, new Object[]{}), ref hWnd);
            return hWnd;
        }
        /// <summary>
        /// Climbs parents and returns the first ancestor that has no parent. For a chain toolbar,
        /// dock, frame it returns frame. A toolbar with no parent gives IntPtr.Zero.
        /// </summary>
        private IntPtr GetAppHandle(IntPtr cmdBarHandle)
		{
			if (cmdBarHandle == IntPtr.Zero)
				return IntPtr.Zero;
            IntPtr hwndapp;
            for (hwndapp = Win32API.GetParent(cmdBarHandle); hwndapp != IntPtr.Zero;
					hwndapp = Win32API.GetParent(hwndapp))
            {
                if (Win32API.GetParent(hwndapp) == IntPtr.Zero)
                    return hwndapp;
            }
			return IntPtr.Zero;
		}
        /// <summary>
        /// All three keys must match: toolbar name, host window and toolbar window.
        /// </summary>
        private EXCommandBarItem GetCommandBarItem(String commandBarName, IntPtr hostWindowHWND,
                IntPtr commandBarHWND)
        {
			foreach(EXCommandBarItem item in this)
				if ((item.CommandBarName == commandBarName) &&
					(item.HostWindowHWND == hostWindowHWND) &&
					(item.CommandBarHWND == commandBarHWND))
					return item;
			return null;
        }
		/// <summary>
		/// Adds a new item and makes sure the host window has exactly one HostWindowHook registered
		/// in hooks.
		/// </summary>
		private EXCommandBarItem AddCommandBarItem(Object cmdBar, IntPtr hostWindowHWND,
			IntPtr commandBarHWND)
		{
		    EXCommandBarItem item = new EXCommandBarItem(this, cmdBar, hostWindowHWND, commandBarHWND);
		    if (this.List.Add(item) >= 0)
		    {
		        if (this.hooks.IndexOf(hostWindowHWND) == null)
		            new HostWindowHook(hostWindowHWND, this.hooks);
		        return item;
		    }
		    else
		        return null;
        }
        /// <summary>
        /// Reads the host application's version lazily and caches it. While it stays empty, for
        /// example because HostApplication is null or the read throws, each access tries again.
        /// </summary>
        internal String HostVersion
        {
            get 
            {
                if (this.hostVersion == String.Empty)
                if (this.addinModule != null)
                {
                    Object application = this.addinModule.GetType().InvokeMember(
                        "HostApplication", BindingFlags.GetProperty, null, this.addinModule, new Object[] { });
                    if (application != null)
                        try
                        {
                            this.hostVersion = (String)application.GetType().InvokeMember("Version",
                                BindingFlags.GetProperty, null, application, new Object[] { });
                        }
                        catch
                        {
                        }
                }
                return this.hostVersion; 
            }
        }
        internal OBDELIXOfficeHostApp HostApp
        {
            get { return this.hostApp; }
        }
        internal Object AddInModule
        {
            get { return this.addinModule; }
        }
	}
}
