/*
 * Stand-in for Office: an application with its main window, its CommandBars collection (a
 * connection point that fires OnUpdate), toolbars with their windows and buttons, and Outlook's
 * explorer and inspector windows. Only the members that ObroVik.ToolbarControls calls are here.
 * A toolbar's window (class MsoCommandBar, titled with its name) is a child of its host window;
 * its buttons lie side by side on it, and it takes their size as a docked toolbar does.
 */
namespace ObroVik.ToolbarControls.Stubs
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Windows.Forms;
	using ObroVik.ToolbarControls;

	/// <summary>
	/// An Office application; for a host other than Outlook, Window is its main window.
	/// </summary>
	public class Application
	{
		public Application(string name, string version, string windowClass)
		{
			this.Name = name;
			this.Version = version;
			this.CommandBars = new CommandBars();
			this.Explorers = new ArrayList();
			this.Inspectors = new ArrayList();
			this.Window = Native.CreateWindowEx(0, windowClass, name, Native.WS_VISIBLE, 100, 50, 800, 600,
				IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		}
		public string Name { get; private set; }
		public string Version { get; private set; }
		public CommandBars CommandBars { get; private set; }
		public ArrayList Explorers { get; private set; }
		public ArrayList Inspectors { get; private set; }
		public object ActiveWindow { get; set; }
		public IntPtr Window { get; private set; }
	}

	/// <summary>
	/// Office's CommandBars: the connection point of its events, which fires OnUpdate by DispId 1
	/// on every advised sink, as IDispatch::Invoke would.
	/// </summary>
	public class CommandBars : IConnectionPointContainer, IConnectionPoint
	{
		private static readonly Guid EventsIid = new Guid("000C0352-0000-0000-C000-000000000046");
		private Hashtable sinks = new Hashtable();
		private int nextCookie = 1;

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			if (riid != EventsIid)
				throw new COMException("No such connection point.", unchecked((int)0x80040200));
			ppCP = this;
		}
		public void Advise(object pUnkSink, out int pdwCookie)
		{
			pdwCookie = this.nextCookie++;
			this.sinks[pdwCookie] = pUnkSink;
		}
		public void Unadvise(int dwCookie)
		{
			this.sinks.Remove(dwCookie);
		}
		public int SinkCount
		{
			get { return this.sinks.Count; }
		}
		public void FireOnUpdate()
		{
			foreach (object sink in new ArrayList(this.sinks.Values))
				foreach (Type events in sink.GetType().GetInterfaces())
					if (events.GUID == EventsIid)
						foreach (MethodInfo method in events.GetMethods())
							if (((DispIdAttribute)Attribute.GetCustomAttribute(method, typeof(DispIdAttribute))).Value == 1)
								method.Invoke(sink, null);
		}
		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
		public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
		public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// An Office toolbar. Its window exists once MakeWindow has made it under a host window.
	/// </summary>
	public class CommandBar : AccessibleObject, ICommandBar
	{
		private string name;
		private ArrayList buttons = new ArrayList();
		private bool visible;

		public CommandBar(Application application, string name, msoBarPosition position, bool visible, object parent)
		{
			this.Application = application;
			this.name = name;
			this.Position = position;
			this.visible = visible;
			this.Parent = parent;
			this.Controls = new CommandBarControls(this);
		}
		public Application Application { get; private set; }
		public IntPtr Window { get; private set; }
		public ICommandBarControls Controls { get; private set; }
		public msoBarPosition Position { get; private set; }
		public msoBarProtection Protection { get; set; }
		public new object Parent { get; private set; }
		public override string Name
		{
			get { return this.name; }
		}
		public bool Visible
		{
			get { return this.visible; }
			set
			{
				this.visible = value;
				Native.ShowWindow(this.Window, value ? 5 : 0);
			}
		}
		internal ArrayList Buttons
		{
			get { return this.buttons; }
		}
		/// <summary>
		/// Makes the toolbar's window, 4 pixels in and 24 down in its host window.
		/// </summary>
		public void MakeWindow(IntPtr host)
		{
			this.Window = Native.CreateWindowEx(0, "MsoCommandBar", this.name,
				Native.WS_CHILD | (this.visible ? Native.WS_VISIBLE : 0), 4, 24, 0, 0, host, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			this.Layout();
		}
		public ICommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
		{
			foreach (CommandBarButton button in this.buttons)
				if (button.Tag == (Tag as string))
					return button;
			return null;
		}
		/// <summary>
		/// Sizes the window to its visible buttons; a change of size reaches the window as WM_SIZE.
		/// </summary>
		internal void Layout()
		{
			int width = 0, height = 0;
			foreach (CommandBarButton button in this.buttons)
				if (button.Visible)
				{
					width += button.Width;
					height = Math.Max(height, button.Height);
				}
			if (this.Window != IntPtr.Zero)
				Native.MoveWindow(this.Window, 4, 24, width, height, true);
		}
	}

	/// <summary>
	/// The controls of a toolbar.
	/// </summary>
	public class CommandBarControls : ICommandBarControls
	{
		private CommandBar commandBar;

		internal CommandBarControls(CommandBar commandBar)
		{
			this.commandBar = commandBar;
		}
		public ICommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
		{
			CommandBarButton button = new CommandBarButton(this.commandBar);
			this.commandBar.Buttons.Add(button);
			this.commandBar.Layout();
			return button;
		}
	}

	/// <summary>
	/// A button of a toolbar; Left and Top are in screen coordinates.
	/// </summary>
	public class CommandBarButton : ICommandBarControl
	{
		private CommandBar commandBar;
		private int width = 23, height = 22;
		private bool visible = true;

		internal CommandBarButton(CommandBar commandBar)
		{
			this.commandBar = commandBar;
		}
		public object Application
		{
			get { return this.commandBar.Application; }
		}
		public ICommandBar Parent
		{
			get { return this.commandBar; }
		}
		public string Tag { get; set; }
		public bool BeginGroup { get; set; }
		public bool Enabled { get; set; }
		public bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; this.commandBar.Layout(); }
		}
		public int Width
		{
			get { return this.width; }
			set { this.width = value; this.commandBar.Layout(); }
		}
		public int Height
		{
			get { return this.height; }
			set { this.height = value; this.commandBar.Layout(); }
		}
		public int Left
		{
			get { return this.ScreenPosition().x; }
		}
		public int Top
		{
			get { return this.ScreenPosition().y; }
		}
		private Native.POINT ScreenPosition()
		{
			Native.POINT position = new Native.POINT();
			foreach (CommandBarButton button in this.commandBar.Buttons)
			{
				if (button == this)
					break;
				if (button.Visible)
					position.x += button.Width;
			}
			Native.ClientToScreen(this.commandBar.Window, ref position);
			return position;
		}
	}

	/// <summary>
	/// An Outlook explorer or inspector with its top-level window.
	/// </summary>
	public class OutlookWindow : IOleWindow
	{
		public OutlookWindow(Application application)
		{
			this.Application = application;
			this.Window = Native.CreateWindowEx(0, "rctrl_renwnd32", application.Name, Native.WS_VISIBLE, 100, 50, 800, 600,
				IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		}
		public Application Application { get; private set; }
		public IntPtr Window { get; private set; }
		public void GetWindow(out IntPtr phwnd)
		{
			phwnd = this.Window;
		}
	}
}
