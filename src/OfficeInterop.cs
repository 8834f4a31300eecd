/*
 * The members of Office's command bar objects that the library calls, as dispinterfaces with
 * Office's interface ids, and the window interface of Outlook's explorers and inspectors.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.Runtime.InteropServices;

	public enum MsoControlType
	{
		msoControlButton = 1
	}

	public enum msoBarPosition
	{
		msoBarLeft = 0,
		msoBarRight = 2
	}

	[Flags]
	public enum msoBarProtection
	{
		msoBarNoCustomize = 1,
		msoBarNoResize = 2,
		msoBarNoChangeVisible = 8,
		msoBarNoChangeDock = 16
	}

	/// <summary>
	/// An Office toolbar.
	/// </summary>
	[ComImport, Guid("000C0304-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ICommandBar
	{
		ICommandBarControls Controls { get; }
		ICommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive);
		msoBarPosition Position { get; }
		msoBarProtection Protection { get; set; }
		object Parent { get; }
		string Name { get; }
		bool Visible { get; }
	}

	/// <summary>
	/// The controls of an Office toolbar.
	/// </summary>
	[ComImport, Guid("000C0306-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ICommandBarControls
	{
		ICommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
	}

	/// <summary>
	/// A control on an Office toolbar; Left and Top are screen coordinates.
	/// </summary>
	[ComImport, Guid("000C0308-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ICommandBarControl
	{
		object Application { get; }
		ICommandBar Parent { get; }
		string Tag { get; set; }
		bool BeginGroup { get; set; }
		bool Visible { get; set; }
		bool Enabled { get; set; }
		int Height { get; set; }
		int Width { get; set; }
		int Left { get; }
		int Top { get; }
	}

	/// <summary>
	/// The window of an OLE object, such as an Outlook explorer or inspector.
	/// </summary>
	[ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleWindow
	{
		void GetWindow(out IntPtr phwnd);
	}
}
