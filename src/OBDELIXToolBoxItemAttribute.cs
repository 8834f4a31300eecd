/*
 * The attribute picks one of two toolbox icon resources for a class, depending on the version of
 * the Visual Studio instance hosting the designer. It finds that instance through the COM running
 * object table. First it matches a DTE moniker that ends with the current process id. Failing
 * that, it matches a solution moniker whose IDE main window is this process's main window. The
 * result is cached in a static field, and any failure falls back to the first icon.
 */
namespace ObroVik.ToolbarControls
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Diagnostics;

	/// <summary>
	/// Represents an OBDELIXToolBoxItemAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
    internal class OBDELIXToolBoxItemAttribute : ToolboxBitmapAttribute
	{
        /// <summary>
        /// Cached automation object shared by every attribute instance, so the running object table
        /// is searched only until one lookup succeeds.
        /// </summary>
        private static object _DTE;
        /// <summary>
        /// The icon name is chosen during the base constructor call, so the version probe runs each
        /// time the attribute is constructed.
        /// </summary>
        public OBDELIXToolBoxItemAttribute(Type type, string iconName, string iconName11)
            : base(type, SelectIconName(iconName, iconName11))
        {
        }
        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        static extern int GetRunningObjectTable(int reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable prot);
        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        static extern int CreateBindCtx(int reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);
        private static object GetDTE()
        {
            object DTE;

            IntPtr fetched = IntPtr.Zero;

            System.Runtime.InteropServices.ComTypes.IRunningObjectTable prot;
            System.Runtime.InteropServices.ComTypes.IEnumMoniker em;
            System.Runtime.InteropServices.ComTypes.IBindCtx bc;

            string name, processId;
            long windowHandle = 0;

            GetRunningObjectTable(0, out prot);
            prot.EnumRunning(out em);
            em.Reset();

            System.Runtime.InteropServices.ComTypes.IMoniker[] monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];

            bool noMainWindow = false;
            // The process id as a string is compared against the end of DTE moniker names below.
            processId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            try
            {
                windowHandle = (int)MainWindowFinder.Find(System.Diagnostics.Process.GetCurrentProcess().Id);
            }
            catch
            {
                // If the main window cannot be found, this flag makes the first solution moniker
                // match regardless of its window.
                noMainWindow = true;
            }

            while (em.Next(1, monikers, fetched) == 0)
            {
                CreateBindCtx(0, out bc);

                monikers[0].GetDisplayName(bc, null, out name);

                // A DTE moniker counts only if its name ends with this process's id; the object is
                // then returned directly.
                if (name.StartsWith("!VisualStudio.DTE") || name.StartsWith("!WDExpress.DTE"))
                {
                    if (name.EndsWith(":" + processId))
                    {
                        prot.GetObject(monikers[0], out DTE);
                        return DTE;
                    }
                }

                // For a moniker ending in .sln (compared case-insensitively), the code takes the
                // bound object's Parent and compares its MainWindow.HWnd with this process's main
                // window.
                if (Path.HasExtension(name) &&
                    string.Compare(Path.GetExtension(name), ".sln", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    prot.GetObject(monikers[0], out DTE);
                    object solutionDTE = DTE.GetType().InvokeMember("Parent", System.Reflection.BindingFlags.GetProperty, null, DTE, null);
                    
                    object mainWindow = solutionDTE.GetType().InvokeMember("MainWindow", System.Reflection.BindingFlags.GetProperty, null, solutionDTE, null);
                    long dteWindowHandle = 0L;
                    object hwnd = mainWindow.GetType().InvokeMember("HWnd", System.Reflection.BindingFlags.GetProperty, null, mainWindow, null);
                    // HWnd may come back as an IntPtr or as a number, so both forms are converted
                    // to a 64-bit value before comparing.
                    if (hwnd is IntPtr)
                        dteWindowHandle = ((IntPtr)hwnd).ToInt64();
                    else
                        dteWindowHandle = Convert.ToInt64(hwnd);

                    if (windowHandle == dteWindowHandle || noMainWindow)
                        return solutionDTE;
                }
            }

            return null;
        }
        private static string GetDTEVersion()
        {
            if (_DTE != null)
            {
                try
                {
                    string regRoot = (string)_DTE.GetType().InvokeMember("RegistryRoot", System.Reflection.BindingFlags.GetProperty, null, _DTE, null);
                    if (!string.IsNullOrEmpty(regRoot))
                        return Path.GetFileName(regRoot).Split('.')[0];
                }
                catch
                {
                }

            }
            // Falls back to "8" when there is no DTE or RegistryRoot cannot be read, which
            // SelectIconName treats as older than 11.
            return "8";

        }

        private static string SelectIconName(string iconName, string iconName11)
        {
            string selectedIconName = iconName;
            try
            {
                if (_DTE == null)
                    _DTE = GetDTE();
                // A version of 11 or higher selects the second icon name; any exception, including
                // a non-numeric version string, keeps the first.
                if (Convert.ToInt32(GetDTEVersion()) >= 11)
                    selectedIconName = iconName11;
            }
            catch
            {
            }
            return selectedIconName;
        }
	}
}
