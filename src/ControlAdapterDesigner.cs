/*
 * A component designer that, when attached to a component, finds the Visual Studio automation
 * object for the current process and sets CopyLocal and SpecificVersion to false on the active
 * project's reference named "ObroVik.ToolbarControls.2005". Initialize calls GetDTE, which fills
 * dteObj. It then calls GetCurrentProject, which reads dteObj to walk from the active document to
 * its project. Every automation call is late-bound through reflection InvokeMember, and every
 * failure is swallowed so that designer initialization still finishes.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ObroVik.ToolbarControls;

namespace ObroVik.ToolbarControls
{
    internal class ControlAdapterDesigner : System.ComponentModel.Design.ComponentDesigner
    {
        /// <summary>
        /// Invariant culture keeps the case-insensitive extension check in CompareOBDELIXStrings
        /// the same on every machine culture.
        /// </summary>
        private static CultureInfo OBDELIXCultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Written only by GetDTE and read by GetCurrentProject, so GetDTE must run first or
        /// GetCurrentProject returns null.
        /// </summary>
        private object dteObj = null;
        public ControlAdapterDesigner() { }

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            base.Initialize(component);

            // set CopyLocal and SpecificVersion to false for ObroVik.ToolbarControls.2005

            try
            {
                // When no matching entry is found, the exception thrown below is caught by the
                // outer catch and the reference is left unchanged.
                this.GetDTE();
                if (this.dteObj == null)
                    throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");

                object prj = this.GetCurrentProject();
                if (prj != null)
                {
                    try
                    {
                        // prj holds the project's Object property value as returned by
                        // GetCurrentProject, and References is read from that value.
                        object refs = prj.GetType().InvokeMember("References",
                            System.Reflection.BindingFlags.GetProperty, null, prj, null);

                        if (refs != null)
                        {
                            // The reference is looked up by name; if Item throws, the inner catch
                            // skips both property updates.
                            object obj_ref = refs.GetType().InvokeMember("Item",
                                BindingFlags.InvokeMethod,
                                null, refs, new object[] { "ObroVik.ToolbarControls.2005" });

                            if (obj_ref != null)
                            {
                                obj_ref.GetType().InvokeMember("CopyLocal",
                                    System.Reflection.BindingFlags.SetProperty, null, obj_ref,
                                    new object[] { false });
                                // Runs only if setting CopyLocal did not throw.
                                obj_ref.GetType().InvokeMember("SpecificVersion",
                                    System.Reflection.BindingFlags.SetProperty, null, obj_ref,
                                    new object[] { false });
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Runs in the finally, so prj is released whether or not the reference
                        // update succeeded.
                        Marshal.ReleaseComObject(prj);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Case-insensitive equality, for example ".SLN" against ".sln" returns true.
        /// </summary>
        private bool CompareOBDELIXStrings(string str1, string str2)
        {
            if (string.Compare(str1, str2, true, ControlAdapterDesigner.OBDELIXCultureInfo) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Scans the running object table one moniker at a time and stops at the first entry that
        /// identifies this process's automation object.
        /// </summary>
        private void GetDTE()
        {
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot;
            Win32API.GetRunningObjectTable(0, out rot);
            System.Runtime.InteropServices.ComTypes.IEnumMoniker enumMoniker;
            rot.EnumRunning(out enumMoniker);
            enumMoniker.Reset();

            System.Runtime.InteropServices.ComTypes.IBindCtx bindCtx;
            IntPtr fetched = IntPtr.Zero;
            System.Runtime.InteropServices.ComTypes.IMoniker[] monikers =
                new System.Runtime.InteropServices.ComTypes.IMoniker[1];

            // Process id as a decimal string; for id 1234, a display name ending in ":1234"
            // belongs to this process.
            string strMK, ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            int CurrentSolutionMainWindowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle.ToInt32();

            // Next returns 0 while it still yields an entry; the loop ends when the table is
            // exhausted.
            while (enumMoniker.Next(1, monikers, fetched) == 0)
            {
                Win32API.CreateBindCtx(0, out bindCtx);
                monikers[0].GetDisplayName(bindCtx, null, out strMK);

                // The object is fetched for every entry before the checks; dteObj is set only by a
                // match, so it stays null when no entry matches.
                object entryObj;
                rot.GetObject(monikers[0], out entryObj);

                // First rule: a DTE entry whose name ends with this process id is taken directly.
                if (strMK.StartsWith("!VisualStudio.DTE.") && strMK.EndsWith(":" + ProcessId))
                {
                    rot.GetObject(monikers[0], out dteObj);
                    break;
                }

                // Second rule: for a ".sln" entry, its Parent is taken as the DTE, but only if
                // that DTE's main window handle equals this process's main window handle.
                if (Path.HasExtension(strMK) && CompareOBDELIXStrings(Path.GetExtension(strMK), ".sln"))
                {
                    object dte = entryObj.GetType().InvokeMember("Parent",
                        System.Reflection.BindingFlags.GetProperty, null, entryObj, null);
                    object mainWindow = dte.GetType().InvokeMember("MainWindow",
                        System.Reflection.BindingFlags.GetProperty, null, dte, null);
                    int MainWindowHandle = Convert.ToInt32(mainWindow.GetType().InvokeMember("HWnd",
                        System.Reflection.BindingFlags.GetProperty, null, mainWindow, null));
                    // For example, if both handles are 0x1A2B, this solution's DTE is accepted;
                    // otherwise scanning continues.
                    if (CurrentSolutionMainWindowHandle == MainWindowHandle)
                    {
                        dteObj = dte;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Follows ActiveDocument, then ProjectItem, then ContainingProject, then Object; a null at
        /// any step or any exception yields null.
        /// </summary>
        private object GetCurrentProject()
        {
            object projectItem = null;
            object document = null;
            object prj = null;

            try
            {
                if (this.dteObj != null)
                {
                    document = this.dteObj.GetType().InvokeMember("ActiveDocument",
                        System.Reflection.BindingFlags.GetProperty, null, this.dteObj, null);
                }
                if (document != null)
                {
                    projectItem = document.GetType().InvokeMember("ProjectItem",
                        System.Reflection.BindingFlags.GetProperty, null, document, null);
                }
                if (projectItem != null)
                {
                    prj = projectItem.GetType().InvokeMember("ContainingProject",
                        System.Reflection.BindingFlags.GetProperty, null, projectItem, null);
                }
                if (prj != null)
                {
                    // Returns the project's Object property rather than the project itself,
                    // because Initialize reads References from this value.
                    return prj.GetType().InvokeMember("Object",
                        System.Reflection.BindingFlags.GetProperty, null, prj, null);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
