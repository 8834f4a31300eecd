/*
 * The library's own declarations: the Office host an adapter serves, the toolbar positions in
 * Office's numbering, and the handler type of the adapters' ControlNeeded event.
 */
namespace ObroVik.ToolbarControls
{
	using System;

	/// <summary>
	/// The Office application that an adapter serves.
	/// </summary>
	public enum OBDELIXOfficeHostApp
	{
		ohaUnknown,
		ohaExcel,
		ohaOutlook,
		ohaPowerPoint,
		ohaWord
	}

	/// <summary>
	/// Toolbar positions, numbered as Office numbers them, so that a toolbar's Position casts to it.
	/// </summary>
	public enum OBDELIXMsoBarPosition
	{
		obdelixMsoBarLeft = 0,
		obdelixMsoBarRight = 2,
		obdelixMsoBarFloating = 4
	}

	/// <summary>
	/// Handles ControlNeeded, raised before the control of an adapter is created.
	/// </summary>
	public delegate void OBDELIXEvents_ControlNeeded(object sender, EventArgs e);
}
