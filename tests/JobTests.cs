/*
 * Tests each job of the library end to end through the Host helper. Host builds a host
 * application, its toolbars and its adapters, and calls the adapters' non-public methods by
 * reflection. A typical test creates an adapter, runs CreateInstance and shows the toolbar. It
 * then finds the hosted container through the shared adapter manager and checks the container's
 * parent window, location and visibility. Each using block ends with Host.Dispose, which disposes
 * the adapters, the static manager and the windows, so every test starts from its own host.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ObroVik.ToolbarControls;
using ObroVik.ToolbarControls.Stubs;

/// <summary>
/// One test a job of the library, driven as the add-in framework drives it.
/// </summary>
public class JobTests
{
	[Fact]
	public void DesignerRunsAndToolboxIconIsFound()
	{
		using (var adapter = new OBDELIXExcelControlAdapter())
		{
			var designer = TypeDescriptor.CreateDesigner(adapter, typeof(IDesigner));
			Assert.IsType<ControlAdapterDesigner>(designer);
			designer.Initialize(adapter);
			Assert.Same(adapter, designer.Component);
		}
		var icon = (ToolboxBitmapAttribute)TypeDescriptor.GetAttributes(typeof(OBDELIXWordControlAdapter))[typeof(ToolboxBitmapAttribute)];
		Assert.IsType<OBDELIXToolBoxItemAttribute>(icon);
		Assert.NotNull(icon.GetImage(typeof(OBDELIXWordControlAdapter)));
	}

	[Fact]
	public void RuntimeAdapterCopiesTheHandlerOfItsOwnTypeAndServesItsHost()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			// Two distinct handlers let the assertion tell which one the runtime adapter copied:
			// the Excel adapter's, which matches its own type, and not the Word adapter's in the
			// same container.
			OBDELIXEvents_ControlNeeded word = (s, e) => { }, excel = (s, e) => { };
			new OBDELIXWordControlAdapter(host.Module.GetContainer()).ControlNeeded += word;
			new OBDELIXExcelControlAdapter(host.Module.GetContainer()).ControlNeeded += excel;
			var bar = host.Bar("Standard", false, host.App.Window);
			var adapter = host.Adapter<OBDELIXExcelControlAdapter>(new OBDELIXCommandBar(bar));

			Assert.Same(excel, adapter.controlNeeded);
			// The shared manager reports Excel as its host, matching the application this Host was
			// built for.
			Assert.Equal(OBDELIXOfficeHostApp.ohaExcel, OBDELIXAdapterManager.Manager.HostApp);
		}
	}

	[Fact]
	public void CreateInstanceAddsTheButtonAndHostsTheControlOverIt()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			// A plain button is added first, so the control's button comes after it and the
			// container's x offset is the (23, 0) checked below.
			bar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
			var combo = new ComboBox { Width = 120 };
			// The owner starts with no control. The ControlNeeded handler supplies the combo, and
			// raised proves CreateInstance asked for it exactly once.
			var owner = new AdvancedControl(host.Module, new OBDELIXCommandBar(bar), "combo", null);
			int raised = 0;
			new OBDELIXExcelControlAdapter(host.Module.GetContainer()).ControlNeeded += (s, e) => { raised++; owner.Control = combo; };
			var adapter = host.Adapter<OBDELIXExcelControlAdapter>(owner);

			var button = (ICommandBarControl)Host.Call(adapter, "CreateInstance");
			Assert.Equal(1, raised);
			Assert.Equal("combo", button.Tag);
			// The placeholder button is disabled and at least as big as the combo. The toolbar is
			// locked against customizing, resizing and redocking, but not against hiding as it is
			// for the Outlook adapter.
			Assert.False(button.Enabled);
			Assert.True(button.Width >= combo.Width && button.Height >= combo.Height);
			Assert.Equal(msoBarProtection.msoBarNoCustomize | msoBarProtection.msoBarNoResize | msoBarProtection.msoBarNoChangeDock, bar.Protection);

			// Only once the toolbar is shown is the container expected to sit in the toolbar
			// window and be visible.
			bar.Visible = true;
			var container = Host.Item(adapter).Container;
			Assert.Same(combo, container.Instance);
			Assert.Equal(bar.Window, Native.GetParent(container.Handle));
			Assert.Equal(new Point(23, 0), container.Location);
			Assert.True(container.Visible);
		}
	}

	[Fact]
	public void GetActiveInstanceReturnsTheHostedControl()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			var combo = new ComboBox();
			// Host.Create gives the owner the combo up front and runs CreateInstance, so no
			// ControlNeeded handler is needed.
			var adapter = host.Create<OBDELIXExcelControlAdapter>(host.Bar("Standard", false, host.App.Window), "combo", combo);

			Assert.Same(combo, Host.Call(adapter, "GetActiveInstance"));
		}
	}

	[Fact]
	public void ExplorerToolbarGetsTheControlAndClosingTheExplorerRemovesIt()
	{
		using (var host = new Host("Microsoft Outlook"))
		{
			var explorer = host.Window();
			var bar = host.Bar("Standard", false, explorer.Window);
			// The explorer's window procedure is saved before any hook, so the test can check that
			// closing the explorer restores it.
			IntPtr proc = Win32API.GetWindowLong(explorer.Window, Win32API.GWL_WNDPROC);
			var adapter = host.Adapter<OBDELIXOutlookControlAdapter>(new OBDELIXOlExplorerCommandBar(bar));
			// The explorer is activated before CreateInstance, in the order the framework uses.
			Host.Call(adapter, "ExplorerActivate", explorer);
			Host.Call(adapter, "CreateInstance");
			bar.Visible = true;
			var container = Host.Item(adapter).Container;
			Assert.Equal(bar.Window, Native.GetParent(container.Handle));

			// Closing the explorer removes every item from the manager, disposes the container and
			// puts back the original window procedure.
			Host.Call(adapter, "ExplorerClose", explorer);
			Assert.Empty(OBDELIXAdapterManager.Manager);
			Assert.True(container.IsDisposed);
			Assert.Equal(proc, Win32API.GetWindowLong(explorer.Window, Win32API.GWL_WNDPROC));
		}
	}

	[Fact]
	public void InspectorActivateShowsTheControlsOfAHiddenToolbarAgain()
	{
		using (var host = new Host("Microsoft Outlook"))
		{
			var inspector = host.Window();
			var bar = host.Bar("Standard", false, inspector.Window);
			var adapter = host.Adapter<OBDELIXOutlookControlAdapter>(new OBDELIXOlInspectorCommandBar(bar));
			Host.Call(adapter, "NewInspector", inspector);
			Host.Call(adapter, "CreateInstance");
			bar.Visible = true;
			// Hiding the shown toolbar marks both the item's hook and the item hidden.
			// InspectorActivate must undo both and parent the container to the toolbar window
			// again.
			bar.Visible = false;
			var item = OBDELIXAdapterManager.Manager[0];
			Assert.True(item.Hook.Hidden);
			Assert.False(item.visible);

			Host.Call(adapter, "InspectorActivate", inspector);
			Assert.False(item.Hook.Hidden);
			Assert.True(item.visible);
			Assert.Equal(bar.Window, Native.GetParent(item[0].Container.Handle));
		}
	}

	[Fact]
	public void PowerPointControlWaitsForItsToolbarWindow()
	{
		using (var host = new Host("Microsoft PowerPoint", "11.0", "PP11FrameClass"))
		{
			// The toolbar is visible but has no window yet. After an update the control waits in
			// pptControls instead of becoming an item of the manager.
			var bar = host.Bar("Standard", true, IntPtr.Zero);
			var adapter = host.Create<OBDELIXPowerPointControlAdapter>(bar, "combo", new ComboBox());
			host.App.CommandBars.FireOnUpdate();
			Assert.Empty(OBDELIXAdapterManager.Manager);
			Assert.Single(OBDELIXAdapterManager.Manager.pptControls);

			// Once the toolbar has a window, the next update turns the waiting control into an
			// item and sets pptControls to null. It also leaves no CommandBars update sink, as
			// SinkCount 0 shows.
			bar.MakeWindow(host.App.Window);
			host.App.CommandBars.FireOnUpdate();
			Assert.Null(OBDELIXAdapterManager.Manager.pptControls);
			Assert.Equal(0, host.App.CommandBars.SinkCount);
			Assert.Equal(bar.Window, OBDELIXAdapterManager.Manager[0].CommandBarHWND);
			Assert.Single(OBDELIXAdapterManager.Manager[0]);
			// A button added later resizes the visible toolbar, which shows the control.
			bar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
			Assert.Equal(bar.Window, Native.GetParent(Host.Item(adapter).Container.Handle));
		}
	}

	[Fact]
	public void ToolbarWindowMadeAfterTheFirstTickIsFoundAndShown()
	{
		using (var host = new Host("Microsoft Outlook"))
		{
			var explorer = host.Window();
			// The toolbar starts with no window, so 700 ms of pumped messages still leave the item
			// without a toolbar handle.
			var bar = host.Bar("Standard", true, IntPtr.Zero);
			var adapter = host.Adapter<OBDELIXOutlookControlAdapter>(new OBDELIXOlExplorerCommandBar(bar));
			Host.Call(adapter, "ExplorerActivate", explorer);
			Host.Call(adapter, "CreateInstance");
			Host.Pump(700);
			Assert.Equal(IntPtr.Zero, OBDELIXAdapterManager.Manager[0].CommandBarHWND);

			// Making the window later and pumping timers again lets the item find the handle,
			// parent the container to it and show it.
			bar.MakeWindow(explorer.Window);
			Host.Pump(1500);
			Assert.Equal(bar.Window, OBDELIXAdapterManager.Manager[0].CommandBarHWND);
			Assert.Equal(bar.Window, Native.GetParent(Host.Item(adapter).Container.Handle));
			Assert.True(Host.Item(adapter).Container.Visible);
		}
	}

	[Fact]
	public void DisposingTheAdaptersDisposesTheirItemsAndTheLastTheManager()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			var first = host.Create<OBDELIXExcelControlAdapter>(bar, "first", new ComboBox());
			var second = host.Create<OBDELIXExcelControlAdapter>(bar, "second", new TextBox());
			var container = Host.Item(first).Container;

			// Disposing the first adapter disposes its container and removes its item, while the
			// manager survives for the second adapter. Disposing the second and last adapter
			// leaves Manager null.
			first.Dispose();
			Assert.True(container.IsDisposed);
			Assert.Null(Host.Item(first));
			Assert.NotNull(OBDELIXAdapterManager.Manager);
			second.Dispose();
			Assert.Null(OBDELIXAdapterManager.Manager);
		}
	}
}
