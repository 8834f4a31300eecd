/*
 * Each adapter is a component that holds a ControlNeeded handler and a fixed Office host type, and
 * hands every runtime request to the single OBDELIXAdapterManager shared by all adapters, always
 * passing along its owner object. The owner-taking constructor runs at runtime. It finds the
 * matching design-time component in the add-in module's container, copies that component's
 * handler, and then initializes the manager for this adapter's host. The Excel, Outlook,
 * PowerPoint and Word subclasses differ only in the HostType value they report and the text that
 * ToString returns.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Drawing.Design;

	#region OBDELIXControlAdapter class
	/// <summary>
	/// Represents an ActiveX control wrapper.
	/// </summary>
	[ToolboxItem(false), ComVisible(false)]
	[Designer(typeof(ControlAdapterDesigner))]
	public class OBDELIXControlAdapter : System.ComponentModel.Component
	{
		/// <summary>
		/// Object passed to the runtime constructor; it stays null for adapters built by the
		/// designer constructors, and every manager call below forwards it unchanged.
		/// </summary>
		private object owner;
		/// <summary>
		/// Single handler slot, not a multicast list; the runtime constructor copies it from the
		/// design-time component of the same type.
		/// </summary>
		internal OBDELIXEvents_ControlNeeded controlNeeded;
		/// <summary>
		/// Default constructor.
		/// </summary>
		public OBDELIXControlAdapter()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="container">Container instance.</param>
		public OBDELIXControlAdapter(IContainer container)		
		{
			// Registering with the container is what lets the runtime constructor later find this
			// instance by type name and copy its handler.
			container.Add(this);
			InitializeComponent();
		}
		#region Component methods
		/// <summary>
		/// Releases the unmanaged resources used by the Component instance and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// The manager release happens only on the managed disposal path and only when the
				// shared manager exists.
				if(Manager != null)
					Manager.DisposeControlAdapter(this);
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
		}
		#endregion
		#region Internal methods
		/// <summary>
		/// Runtime constructor: reads the owner's AddinModule, copies the handler from the
		/// design-time twin, then sets up the shared manager.
		/// </summary>
		public OBDELIXControlAdapter(object owner, int dummy)
		{
			InitializeComponent();
			this.owner = owner;
			// This reflection call sits outside the try, so an owner without an AddinModule
			// property makes the constructor throw.
			object addinModule = owner.GetType().InvokeMember("AddinModule", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, owner, null);
			try
			{
				IContainer container = (IContainer)addinModule.GetType().InvokeMember("GetContainer", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, addinModule, null);
				Type thisType = this.GetType();
				if(container != null)
				{
					// The match is on the full type name, so an Excel adapter only copies from an
					// Excel adapter; the first match wins and the scan stops there.
					for(int i = 0; i < container.Components.Count; i++)
					{
						if(container.Components[i].GetType().FullName == thisType.FullName)
						{
							this.controlNeeded = ((OBDELIXControlAdapter)container.Components[i]).controlNeeded;
							break;
						}
					}
				}
			}
			catch	{}

			// HostType is virtual and is called here from the base constructor; this works because
			// every override returns a constant and reads no subclass state.
			OBDELIXAdapterManager.Initialize(this.HostType , addinModule);
		}
		#endregion
		#region Events
		/// <summary>
		/// Occurs once before the underlying ActiveX control is created. Allows specifying the type of the ActiveX control to show.
		/// </summary>
		[Description("Occurs before the actual control is created. Allows specifying the control to show.")]
		public event ObroVik.ToolbarControls.OBDELIXEvents_ControlNeeded ControlNeeded 
		{ 
			// Adding a handler replaces whatever was stored before, so only the most recent
			// subscriber is kept.
			add 
			{ 
				controlNeeded = value; 
			} 
			remove
			{
				// Removing clears the slot no matter which handler is passed in.
				controlNeeded = null;
			}
		}
		#endregion

		#region Virtual methods
		/// <summary>
		/// The base adapter reports an unknown host; each subclass overrides this to name its
		/// Office application.
		/// </summary>
		internal virtual OBDELIXOfficeHostApp HostType
		{
			get 
			{
				return OBDELIXOfficeHostApp.ohaUnknown;
			}
		}
		#endregion
		#region internal fields
		internal object Owner 
		{ 
			get 
			{
				return this.owner;
			}
		}
		/// <summary>
		/// Every adapter returns the same static manager instance, so all of them share one set of
		/// tracked toolbars and controls.
		/// </summary>
		internal OBDELIXAdapterManager Manager
		{
			get
			{
				return OBDELIXAdapterManager.Manager;
			}
		}
		#endregion
		/// <summary>
		/// Both calls pass Owner, so the manager keys its lookups by the owner object;
		/// CreateInstance also passes the adapter itself.
		/// </summary>
		protected Control GetActiveInstance()
		{
			return this.Manager.GetActiveInstance(this.Owner);
		}
		protected object CreateInstance()
		{
			return this.Manager.CreateInstance(this.Owner, this);
		}
		/// <summary>
		/// These six forwarders relay Outlook window events (new, activate, close for explorers and
		/// inspectors) to the manager, tagging each one with this adapter's owner.
		/// </summary>
		protected void NewExplorer(object dispObj)
		{
			this.Manager.NewExplorer(dispObj, this.Owner);
		}
		protected void ExplorerActivate(object dispObj)
		{
			this.Manager.ExplorerActivate(dispObj, this.Owner);
		}
		protected void ExplorerClose(object dispObj)
		{
			this.Manager.ExplorerClose(dispObj, this.Owner);
		}
		protected void NewInspector(object dispObj)
		{
			this.Manager.NewInspector(dispObj, this.Owner);
		}
		protected void InspectorActivate(object dispObj)
		{
			this.Manager.InspectorActivate(dispObj, this.Owner);
		}
		protected void InspectorClose(object dispObj)
		{
			this.Manager.InspectorClose(dispObj, this.Owner);
		}
	}
	#endregion

	#region OBDELIXExcelControlAdapter class
	/// <summary>
	/// Represents an ActiveX control wrapper for Excel.
	/// </summary>
	[ToolboxItem(true), DesignTimeVisible(true), ComVisible(false)]
    [OBDELIXToolBoxItemAttribute(typeof(OBDELIXExcelControlAdapter), "OBDELIXExcelControlAdapter.ico", "OBDELIXExcelControlAdapter-11.ico")] 
	public class OBDELIXExcelControlAdapter : OBDELIXControlAdapter
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public OBDELIXExcelControlAdapter()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="container">Container instance.</param>
		public OBDELIXExcelControlAdapter(IContainer container) : base(container)
		{
			container.Add(this);
			InitializeComponent();
		}
		#region Component methods
		private void InitializeComponent()
		{
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Passes straight to the base runtime constructor, which initializes the manager with this
		/// class's HostType.
		/// </summary>
		public OBDELIXExcelControlAdapter(object owner, int dummy) : base(owner, dummy)
		{
		}
		#endregion
		#region System.Object overrides
		/// <summary>
		/// Returns a representation of the class as a string.
		/// </summary>
		/// <returns>Always returns OBDELIXControlAdapter.ohaExcel.</returns>
		public override string ToString()
		{
			// Returns a fixed tag string rather than a type name; the other subclasses follow the
			// same pattern.
			return "OBDELIXControlAdapter.ohaExcel";
		}
		#endregion
		/// <summary>
		/// This value, used by the base constructor, tells the manager which Office application to
		/// serve.
		/// </summary>
		internal override OBDELIXOfficeHostApp HostType
		{
			get 
			{
				return OBDELIXOfficeHostApp.ohaExcel;
			}
		}
	}
	#endregion

	#region OBDELIXOutlookControlAdapter class
	/// <summary>
	/// Represents an ActiveX control wrapper for Outlook.
	/// </summary>
	[ToolboxItem(true), DesignTimeVisible(true), ComVisible(false)]
    [OBDELIXToolBoxItemAttribute(typeof(OBDELIXOutlookControlAdapter), "OBDELIXOutlookControlAdapter.ico", "OBDELIXOutlookControlAdapter-11.ico")] 
	public class OBDELIXOutlookControlAdapter : OBDELIXControlAdapter
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public OBDELIXOutlookControlAdapter()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="container">Container instance.</param>
		public OBDELIXOutlookControlAdapter(IContainer container) : base(container)
		{
			container.Add(this);
			InitializeComponent();
		}
		#region Component methods
		private void InitializeComponent()
		{
		}
		#endregion

		#region Internal methods
		public OBDELIXOutlookControlAdapter(object owner, int dummy) : base(owner, dummy)
		{
		}
		#endregion
		#region System.Object overrides
		/// <summary>
		/// Returns a representation of the class as a string.
		/// </summary>
		/// <returns>Always returns OBDELIXControlAdapter.ohaOutlook.</returns>
		public override string ToString()
		{
			return "OBDELIXControlAdapter.ohaOutlook";
		}
		#endregion

		internal override OBDELIXOfficeHostApp HostType
		{
			get 
			{
				return OBDELIXOfficeHostApp.ohaOutlook;
			}
		}
	}
	#endregion

	#region OBDELIXPowerPointControlAdapter class
	/// <summary>
	/// Represents an ActiveX control wrapper for PowerPoint.
	/// </summary>
	[ToolboxItem(true), DesignTimeVisible(true), ComVisible(false)]
    [OBDELIXToolBoxItemAttribute(typeof(OBDELIXPowerPointControlAdapter), "OBDELIXPowerPointControlAdapter.ico", "OBDELIXPowerPointControlAdapter-11.ico")] 
	public class OBDELIXPowerPointControlAdapter : OBDELIXControlAdapter
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public OBDELIXPowerPointControlAdapter()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="container">Container instance.</param>
		public OBDELIXPowerPointControlAdapter(IContainer container) : base(container)
		{
			container.Add(this);
			InitializeComponent();
		}
		#region Component methods
		private void InitializeComponent()
		{
		}
		#endregion

		#region Internal methods
		public OBDELIXPowerPointControlAdapter(object owner, int dummy) : base(owner, dummy)
		{
		}
		#endregion
		#region System.Object overrides
		/// <summary>
		/// Returns a representation of the class as a string.
		/// </summary>
		/// <returns>Always returns OBDELIXControlAdapter.ohaPowerPoint.</returns>
		public override string ToString()
		{
			return "OBDELIXControlAdapter.ohaPowerPoint";
		}
		#endregion

		internal override OBDELIXOfficeHostApp HostType
		{
			get 
			{
				return OBDELIXOfficeHostApp.ohaPowerPoint;
			}
		}
	}
	#endregion

	#region OBDELIXWordControlAdapter class
	/// <summary>
	/// Represents an ActiveX control wrapper for Word.
	/// </summary>
	[ToolboxItem(true), DesignTimeVisible(true), ComVisible(false)]
    [OBDELIXToolBoxItemAttribute(typeof(OBDELIXWordControlAdapter), "OBDELIXWordControlAdapter.ico", "OBDELIXWordControlAdapter-11.ico")] 
	public class OBDELIXWordControlAdapter : OBDELIXControlAdapter
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public OBDELIXWordControlAdapter()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="container">Container instance.</param>
		public OBDELIXWordControlAdapter(IContainer container) : base(container)
		{
			container.Add(this);
			InitializeComponent();
		}
		#region Component methods
		private void InitializeComponent()
		{
		}
		#endregion

		#region Internal methods
		public OBDELIXWordControlAdapter(object owner, int dummy) : base(owner, dummy)
		{
		}
		#endregion
		#region System.Object overrides
		/// <summary>
		/// Returns a representation of the class as a string.
		/// </summary>
		/// <returns>Always returns OBDELIXControlAdapter.ohaWord.</returns>
		public override string ToString()
		{
			return "OBDELIXControlAdapter.ohaWord";
		}
		#endregion

		internal override OBDELIXOfficeHostApp HostType
		{
			get 
			{
				return OBDELIXOfficeHostApp.ohaWord;
			}
		}
	}
	#endregion
}
