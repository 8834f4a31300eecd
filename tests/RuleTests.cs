/*
 * Checks the smaller rules the library's jobs depend on. These cover button sizing by toolbar
 * orientation, the version check in CreateInstance and toolbar protection flags per adapter. They
 * also cover control placement after a resize, Word's raw window calls, Tab navigation, focus
 * restored on activation, and hook removal out of order. Each test builds its own Host, so the
 * shared adapter manager and windows are torn down after every test.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ObroVik.ToolbarControls;
using ObroVik.ToolbarControls.Stubs;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
	[Fact]
	public void VerticalToolbarButtonTakesWidthAndHeightSwapped()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			// On a left-docked bar the button's sides are swapped, so the combo's 120 width
			// becomes the button's height.
			var bar = host.Bar("Standard", false, host.App.Window, msoBarPosition.msoBarLeft);
			host.Create<OBDELIXExcelControlAdapter>(bar, "combo", new ComboBox { Width = 120 });
			var button = bar.FindControl(Type.Missing, Type.Missing, "combo", Type.Missing, true);

			Assert.Equal(120, button.Height);
			Assert.Equal(23, button.Width);
		}
	}

	[Fact]
	public void Office2007GivesNoControlOutsideOutlook()
	{
		// With version 12.0 and Excel, CreateInstance returns null and adds no button with the
		// tag.
		using (var host = new Host("Microsoft Excel", "12.0"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			var adapter = host.Adapter<OBDELIXExcelControlAdapter>(new OBDELIXCommandBar(bar));

			Assert.Null(Host.Call(adapter, "CreateInstance"));
			Assert.Null(bar.FindControl(Type.Missing, Type.Missing, "combo", Type.Missing, true));
		}
	}

	[Fact]
	public void OutlookAdapterInAnotherApplicationAlsoLocksTheToolbarsVisibility()
	{
		using (var host = new Host("Microsoft Word", "11.0", "OpusApp"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			// An Outlook adapter, even in Word, adds NoChangeVisible to the three flags the Excel
			// adapter sets.
			host.Create<OBDELIXOutlookControlAdapter>(bar, "combo", new ComboBox());

			Assert.Equal(msoBarProtection.msoBarNoCustomize | msoBarProtection.msoBarNoResize |
				msoBarProtection.msoBarNoChangeDock | msoBarProtection.msoBarNoChangeVisible, bar.Protection);
		}
	}

	[Fact]
	public void ToolbarResizePlacesTheControlsAnew()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			// Each box is 40 wide, so the second container starts at x 40. Widening the first
			// button to 60 must move both the container and its stored offset to x 60.
			host.Create<OBDELIXExcelControlAdapter>(bar, "first", new TextBox { Width = 40 });
			var second = host.Create<OBDELIXExcelControlAdapter>(bar, "second", new TextBox { Width = 40 });
			bar.Visible = true;
			Assert.Equal(new Point(40, 0), Host.Item(second).Container.Location);

			bar.FindControl(Type.Missing, Type.Missing, "first", Type.Missing, true).Width = 60;
			Assert.Equal(new Point(60, 0), Host.Item(second).Container.Location);
			Assert.Equal(new Point(60, 0), Host.Item(second).OffsetOfCommandBar);
		}
	}

	[Fact]
	public void WordShowsAndPlacesTheContainerByRawWindowCalls()
	{
		using (var host = new Host("Microsoft Word", "11.0", "OpusApp"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			// The button added first puts the control's button at client x 23 of the toolbar. The
			// container's screen origin must equal that point.
			bar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
			var adapter = host.Create<OBDELIXWordControlAdapter>(bar, "combo", new ComboBox());
			bar.Visible = true;
			var container = Host.Item(adapter).Container;

			// Word shows the container through window calls, so Windows reports it visible while
			// the WinForms Visible property stays false.
			Assert.True(Native.IsWindowVisible(container.Handle));
			Assert.False(container.Visible);
			Native.POINT origin = new Native.POINT(), button = new Native.POINT { x = 23 };
			Native.ClientToScreen(container.Handle, ref origin);
			Native.ClientToScreen(bar.Window, ref button);
			Assert.Equal(button, origin);

			// Hiding the toolbar hides the container and also leaves it with no parent window.
			bar.Visible = false;
			Assert.False(Native.IsWindowVisible(container.Handle));
			Assert.Equal(IntPtr.Zero, Native.GetParent(container.Handle));
		}
	}

	[Fact]
	public void TabAndShiftTabWrapAroundTheControlsOfOneToolbar()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			var adapters = new OBDELIXControlAdapter[3];
			for (int i = 0; i < 3; i++)
				adapters[i] = host.Create<OBDELIXExcelControlAdapter>(bar, "box" + i, new TextBox());
			bar.Visible = true;
			// ProcessDialogKey is protected, so it is called on the containers by reflection.
			MethodInfo dialogKey = typeof(MsoCommandBarShadow3).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance);

			// Tab from the last of the three controls wraps focus to the first, and Shift+Tab from
			// the first wraps back to the last.
			Assert.True((bool)dialogKey.Invoke(Host.Item(adapters[2]).Container, new object[] { Keys.Tab }));
			Assert.Equal(Host.Item(adapters[0]).Container.WindowHandle, Native.GetFocus());
			Assert.True((bool)dialogKey.Invoke(Host.Item(adapters[0]).Container, new object[] { Keys.Shift | Keys.Tab }));
			Assert.Equal(Host.Item(adapters[2]).Container.WindowHandle, Native.GetFocus());
		}
	}

	[Fact]
	public void FocusInAHostedControlComesBackWhenTheHostIsActivatedAgain()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			var bar = host.Bar("Standard", false, host.App.Window);
			var adapter = host.Create<OBDELIXExcelControlAdapter>(bar, "combo", new ComboBox());
			bar.Visible = true;
			var item = OBDELIXAdapterManager.Manager[0];
			// Focusing the hosted control while the host is active sets NeedSetFocus. After the
			// host loses activation, activating it again returns focus to the container.
			Native.SetActiveWindow(host.App.Window);
			Native.SetFocus(Host.Item(adapter).Container.Handle);
			Assert.True(item.NeedSetFocus);
			Native.SetFocus(IntPtr.Zero);
			Native.SetActiveWindow(IntPtr.Zero);

			Native.SetActiveWindow(host.App.Window);
			Assert.Equal(Host.Item(adapter).Container.Handle, Native.GetFocus());

			// Once focus moves to the host window itself the flag clears, and reactivating the
			// host leaves focus on that window.
			Native.SetFocus(host.App.Window);
			Assert.False(item.NeedSetFocus);
			Native.SetActiveWindow(IntPtr.Zero);
			Native.SetActiveWindow(host.App.Window);
			Assert.Equal(host.App.Window, Native.GetFocus());
		}
	}

	[Fact]
	public void TwoHooksOnOneWindowRemovedBottomFirstLeaveTheChainWhole()
	{
		using (var host = new Host("Microsoft Excel"))
		{
			host.Adapter<OBDELIXExcelControlAdapter>(new OBDELIXCommandBar(host.Bar("Standard", false, IntPtr.Zero)));
			IntPtr window = host.App.Window, proc = Win32API.GetWindowLong(window, Win32API.GWL_WNDPROC);
			// The second hook is chained on top of the first. Removing the lower hook first must
			// keep the upper hook's procedure installed, and removing the upper one then restores
			// the original.
			var bottom = new EXCommandBarHook(null, window);
			var top = new EXCommandBarHook(null, window);
			IntPtr topProc = Win32API.GetWindowLong(window, Win32API.GWL_WNDPROC);

			bottom.Dispose();
			Assert.Equal(topProc, Win32API.GetWindowLong(window, Win32API.GWL_WNDPROC));
			top.Dispose();
			Assert.Equal(proc, Win32API.GetWindowLong(window, Win32API.GWL_WNDPROC));
		}
	}
}
