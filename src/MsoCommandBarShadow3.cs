/*
 * MsoCommandBarShadow3 is the container window of one control on a toolbar: a borderless form,
 * without a taskbar button, that hosts the .NET control and lies over the placeholder button that
 * the manager added to the Office toolbar. EXCommandBarItem parents it to the toolbar window.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;

	/// <summary>
	/// The container window that hosts the control of one EXControlItem on its toolbar.
	/// </summary>
	internal class MsoCommandBarShadow3 : Form
	{
		private EXControlItem item;
		private Control instance;
		private bool isChild;

		internal MsoCommandBarShadow3(EXControlItem item)
		{
			this.item = item;
			// The control that the owner holds when the container is made is the one it hosts.
			this.instance = (Control)item.OBDELIXControl.GetType().InvokeMember("Control",
				BindingFlags.GetProperty, null, item.OBDELIXControl, null);
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			if (this.instance != null)
			{
				this.ClientSize = this.instance.Size;
				this.instance.Location = Point.Empty;
				this.Controls.Add(this.instance);
			}
		}
		#region Internal properties
		internal Control Instance
		{
			get { return this.instance; }
		}
		/// <summary>
		/// The window of the hosted control.
		/// </summary>
		internal IntPtr WindowHandle
		{
			get { return (this.instance != null) ? this.instance.Handle : IntPtr.Zero; }
		}
		/// <summary>
		/// Set while the container is moved as a child window by raw window calls (Word).
		/// </summary>
		internal bool IsChild
		{
			get { return this.isChild; }
			set { this.isChild = value; }
		}
		#endregion
		/// <summary>
		/// Puts the container where the native button is on the toolbar window and records that
		/// offset.
		/// </summary>
		internal void SetLocation()
		{
			ICommandBarControl controlObj = this.item.ControlObj;
			if (controlObj == null)
				return;
			Win32API.POINT location = new Win32API.POINT(controlObj.Left, controlObj.Top);
			Win32API.ScreenToClient(this.item.Owner.CommandBarHWND, ref location);
			this.item.OffsetOfCommandBar = location;
			if (this.isChild)
				Win32API.MoveWindow(this.Handle, location.x, location.y, this.Width, this.Height, true);
			else
				this.Location = location;
		}
		/// <summary>
		/// Tab and Shift+Tab move the focus to the next or previous control of the same toolbar.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (((keyData & ~Keys.Shift) == Keys.Tab) && (this.item.Owner != null))
			{
				EXControlItem next = this.item.Owner.GetNextControl(this.item, (keyData & Keys.Shift) == 0);
				if (next != null)
				{
					Win32API.SetFocus(next.Container.WindowHandle);
					return true;
				}
			}
			return base.ProcessDialogKey(keyData);
		}
		/// <summary>
		/// The hosted control belongs to its owner: it is let go, not disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.instance != null))
				this.Controls.Remove(this.instance);
			base.Dispose(disposing);
		}
	}
}
