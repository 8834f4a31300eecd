/*
 * Example: does the add-in framework's part for one Excel toolbar, on the stand-ins of stubs/.
 * A design-time adapter with a ControlNeeded handler sits in the add-in module's container; the
 * runtime adapter (owner, 0) creates the control, which shows up on the toolbar.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObroVik.ToolbarControls;
using ObroVik.ToolbarControls.Stubs;

internal static class Program
{
	private static void Main()
	{
		var excel = new ObroVik.ToolbarControls.Stubs.Application("Microsoft Excel", "11.0", "XLMAIN");
		var toolbar = new CommandBar(excel, "My Toolbar", (msoBarPosition)1, false, excel);
		toolbar.MakeWindow(excel.Window);
		// One of Excel's own buttons comes before ours.
		toolbar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
		var module = new AddinModule(excel);
		var comboBox = new ComboBox { Width = 150 };
		var owner = new AdvancedControl(module, new OBDELIXCommandBar(toolbar), "MyComboBox", comboBox);
		new OBDELIXExcelControlAdapter(module.GetContainer()).ControlNeeded +=
			(sender, e) => Console.WriteLine("ControlNeeded raised by " + sender);

		var adapter = new OBDELIXExcelControlAdapter(owner, 0);
		var button = (ICommandBarControl)Call(adapter, "CreateInstance");
		toolbar.Visible = true;
		for (int i = 0; i < 10; i++, Thread.Sleep(20))
			System.Windows.Forms.Application.DoEvents();

		var container = comboBox.Parent;
		Console.WriteLine("Button: tag {0}, width {1}, height {2}", button.Tag, button.Width, button.Height);
		Console.WriteLine("Toolbar window: {0}", toolbar.Window);
		Console.WriteLine("Container parent window: {0}, location {1}", Native.GetParent(container.Handle), container.Location);
		Console.WriteLine("GetActiveInstance is the ComboBox: {0}", Call(adapter, "GetActiveInstance") == comboBox);
		adapter.Dispose();
	}

	/// <summary>Calls a protected method of the adapter, as the add-in framework does.</summary>
	private static object Call(OBDELIXControlAdapter adapter, string method)
	{
		return typeof(OBDELIXControlAdapter).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adapter, null);
	}
}
