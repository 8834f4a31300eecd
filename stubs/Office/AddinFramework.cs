/*
 * Stand-in for the add-in framework that loads ObroVik.ToolbarControls: the add-in module with
 * its component container, the framework's toolbar wrappers, their controls collections and the
 * "advanced control" that owns a runtime adapter. Only the members that the library reads by
 * reflection are here. The framework's own part (making the runtime adapter with (owner, 0) and
 * calling its protected methods) is done by the caller, as the framework does it.
 */
namespace ObroVik.ToolbarControls.Stubs
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using ObroVik.ToolbarControls;

	/// <summary>
	/// The add-in module: its designer's container and the host application.
	/// </summary>
	public class AddinModule
	{
		private Container container = new Container();

		public AddinModule(Application hostApplication)
		{
			this.HostApplication = hostApplication;
		}
		public Application HostApplication { get; private set; }
		public IContainer GetContainer()
		{
			return this.container;
		}
	}

	/// <summary>
	/// The framework's wrapper of a toolbar of Excel, PowerPoint or Word.
	/// </summary>
	public class OBDELIXCommandBar
	{
		public OBDELIXCommandBar(CommandBar commandBar)
		{
			this.CommandBarObj = commandBar;
			this.Controls = new OBDELIXCommandBarControls(this);
		}
		public CommandBar CommandBarObj { get; private set; }
		public string CommandBarName
		{
			get { return this.CommandBarObj.Name; }
		}
		public msoBarPosition Position
		{
			get { return this.CommandBarObj.Position; }
		}
		public OBDELIXCommandBarControls Controls { get; private set; }
	}

	/// <summary>
	/// The framework's wrapper of a toolbar of an Outlook explorer.
	/// </summary>
	public class OBDELIXOlExplorerCommandBar : OBDELIXCommandBar
	{
		public OBDELIXOlExplorerCommandBar(CommandBar commandBar) : base(commandBar)
		{
		}
	}

	/// <summary>
	/// The framework's wrapper of a toolbar of an Outlook inspector.
	/// </summary>
	public class OBDELIXOlInspectorCommandBar : OBDELIXCommandBar
	{
		public OBDELIXOlInspectorCommandBar(CommandBar commandBar) : base(commandBar)
		{
		}
	}

	/// <summary>
	/// The controls collection of a toolbar wrapper.
	/// </summary>
	public class OBDELIXCommandBarControls
	{
		internal OBDELIXCommandBarControls(OBDELIXCommandBar owner)
		{
			this.Owner = owner;
		}
		public OBDELIXCommandBar Owner { get; private set; }
	}

	/// <summary>
	/// The framework's advanced control: a .NET control to be shown on a toolbar. ControlObj is its
	/// button on the Office toolbar, found by its tag.
	/// </summary>
	public class AdvancedControl
	{
		public AdvancedControl(AddinModule addinModule, OBDELIXCommandBar commandBar, string controlTag, Control control)
		{
			this.AddinModule = addinModule;
			this.Collection = commandBar.Controls;
			this.ControlTag = controlTag;
			this.Control = control;
			this.Visible = true;
			this.Temporary = true;
			this.Parameter = string.Empty;
		}
		public AddinModule AddinModule { get; private set; }
		public OBDELIXCommandBarControls Collection { get; private set; }
		public Control Control { get; set; }
		public string ControlTag { get; private set; }
		public bool Temporary { get; set; }
		public string Parameter { get; set; }
		public bool BeginGroup { get; set; }
		public bool Visible { get; set; }
		public ICommandBarControl ControlObj
		{
			get
			{
				return this.Collection.Owner.CommandBarObj.FindControl(Type.Missing, Type.Missing, this.ControlTag,
					Type.Missing, true);
			}
		}
	}
}
