/*
 * CommandBarsEvents listens to the OnUpdate event of PowerPoint's CommandBars. A PowerPoint
 * toolbar's window may not exist yet when its control is created; the manager keeps such controls
 * in pptControls and adds them once OnUpdate finds the window of every one of them.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;

	/// <summary>
	/// The events of Office's CommandBars collection.
	/// </summary>
	[ComImport, Guid("000C0352-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _CommandBarsEvents
	{
		[DispId(1)]
		void OnUpdate();
	}

	/// <summary>
	/// Sink of CommandBars' OnUpdate for the controls that wait for their toolbar window.
	/// </summary>
	internal class CommandBarsEvents : _CommandBarsEvents, IDisposable
	{
		private OBDELIXAdapterManager manager;
		private IConnectionPoint connectionPoint;
		private int cookie;

		internal CommandBarsEvents(OBDELIXAdapterManager manager)
		{
			this.manager = manager;
		}
		internal void ConnectTo(object commandBars)
		{
			Guid iid = typeof(_CommandBarsEvents).GUID;
			((IConnectionPointContainer)commandBars).FindConnectionPoint(ref iid, out this.connectionPoint);
			this.connectionPoint.Advise(this, out this.cookie);
		}
		public void OnUpdate()
		{
			if (this.manager.adding || (this.manager.pptControls == null))
				return;
			// AddPPTControls is called only once every waiting control's toolbar window exists.
			for (int i = 0; i < this.manager.pptControls.Count; i++)
				if (this.manager.FindCommandBarWindow(this.manager.pptControls[i].commandBarName) == IntPtr.Zero)
					return;
			this.manager.AddPPTControls();
		}
		public void Dispose()
		{
			if (this.connectionPoint != null)
			{
				this.connectionPoint.Unadvise(this.cookie);
				this.connectionPoint = null;
			}
			GC.SuppressFinalize(this);
		}
	}
}
