/*
 * Holds toolbar controls that the manager could not yet attach for the ohaPowerPoint host because
 * the toolbar's window was not found, so they can be attached later. Each PPTControl stores the
 * toolbar name, the control object and its Office command bar control. AddPPTControls in the
 * manager replays these entries and then disposes the whole collection.
 */
using System;

namespace ObroVik.ToolbarControls
{
	internal partial class OBDELIXAdapterManager
	{
        internal class PPTControls : System.Collections.CollectionBase, IDisposable
        {
            internal class PPTControl : IDisposable
            {
                internal String commandBarName = null;
                internal Object control = null;
                internal ICommandBarControl msoControl = null;
                internal PPTControl(String commandBarName, Object control, ICommandBarControl msoControl)
                {
                    this.commandBarName = commandBarName;
                    this.control = control;
                    this.msoControl = msoControl;
                }

                #region IDisposable Members

                /// <summary>
                /// Only drops this entry's references. The toolbar name becomes an empty string
                /// rather than null.
                /// </summary>
                public void Dispose()
                {
                    commandBarName = String.Empty;
                    control = null;
                    msoControl = null;
                }

                #endregion
            }
            private bool disposed = false;
            internal PPTControls()
            {
            }
            ~PPTControls()
            {
                Dispose();
            }
            #region IDisposable Members

            public void Dispose()
            {
                // The flag makes a second call do nothing except suppress finalization again.
                if (!disposed)
                {
                    disposed = true;
                    // Walks backward and disposes every entry, then empties the list.
                    for (int i = Count - 1; i >= 0; i--)
                    {
                        this[i].Dispose();
                    }
                    Clear();
                }
                GC.SuppressFinalize(this);
            }
            
            #endregion

            /// <summary>
            /// Hides the base indexer so callers get a typed PPTControl. An index outside
            /// 0..Count-1 throws from the underlying list.
            /// </summary>
            internal new PPTControl this[int index]
            {
                get { return (PPTControl)List[index]; }
            }

            internal void Add(String commandBarName, Object control, ICommandBarControl msoControl)
            {
                List.Add(new PPTControl(commandBarName, control, msoControl));
            }
        }
	}
}
