using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObroVik.ToolbarControls;
using ObroVik.ToolbarControls.Stubs;

/// <summary>
/// Plays the add-in framework for one Office host of the stand-in: makes its toolbars, advanced
/// controls and runtime adapters (owner, 0), calls the adapters' protected methods by reflection
/// as the framework does, and disposes all of it, windows included.
/// </summary>
internal sealed class Host : IDisposable
{
	internal readonly ObroVik.ToolbarControls.Stubs.Application App;
	internal readonly AddinModule Module;
	private readonly List<OBDELIXControlAdapter> adapters = new List<OBDELIXControlAdapter>();
	private readonly List<IntPtr> windows = new List<IntPtr>();

	internal Host(string name, string version = "11.0", string windowClass = "XLMAIN")
	{
		App = new ObroVik.ToolbarControls.Stubs.Application(name, version, windowClass);
		Module = new AddinModule(App);
		windows.Add(App.Window);
	}

	internal CommandBar Bar(string name, bool visible, IntPtr window, msoBarPosition position = (msoBarPosition)1)
	{
		var bar = new CommandBar(App, name, position, visible, App);
		if (window != IntPtr.Zero)
			bar.MakeWindow(window);
		return bar;
	}

	internal OutlookWindow Window()
	{
		var window = new OutlookWindow(App);
		windows.Add(window.Window);
		return window;
	}

	internal T Adapter<T>(AdvancedControl owner) where T : OBDELIXControlAdapter
	{
		var adapter = (T)Activator.CreateInstance(typeof(T), owner, 0);
		adapters.Add(adapter);
		return adapter;
	}

	/// <summary>A runtime adapter for a new advanced control "combo", holding a ComboBox, on the wrapped bar.</summary>
	internal T Adapter<T>(OBDELIXCommandBar wrapper) where T : OBDELIXControlAdapter
	{
		return Adapter<T>(new AdvancedControl(Module, wrapper, "combo", new ComboBox()));
	}

	/// <summary>A runtime adapter for a new advanced control of the bar, with CreateInstance called.</summary>
	internal T Create<T>(CommandBar bar, string tag, Control control) where T : OBDELIXControlAdapter
	{
		var adapter = Adapter<T>(new AdvancedControl(Module, new OBDELIXCommandBar(bar), tag, control));
		Call(adapter, "CreateInstance");
		return adapter;
	}

	internal static object Call(OBDELIXControlAdapter adapter, string method, params object[] args)
	{
		return typeof(OBDELIXControlAdapter).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(adapter, args);
	}

	internal static EXControlItem Item(OBDELIXControlAdapter adapter)
	{
		foreach (EXCommandBarItem bar in OBDELIXAdapterManager.Manager)
			if (bar.IndexOf(adapter.Owner) != null)
				return bar.IndexOf(adapter.Owner);
		return null;
	}

	/// <summary>Runs the thread's messages, and so its timers, for a while.</summary>
	internal static void Pump(int milliseconds)
	{
		for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(20))
			System.Windows.Forms.Application.DoEvents();
	}

	public void Dispose()
	{
		for (int i = adapters.Count - 1; i >= 0; i--)
			adapters[i].Dispose();
		if (OBDELIXAdapterManager.Manager != null)
			OBDELIXAdapterManager.Manager.Dispose();
		foreach (IntPtr window in windows)
			Native.DestroyWindow(window);
	}
}
