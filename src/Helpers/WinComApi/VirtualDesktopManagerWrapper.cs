using System;
using System.Runtime.InteropServices;
using static WindowTop.Helpers.WinComApi.WinComApiWrappers;

namespace WindowTop.Helpers.WinComApi
{
    public class VirtualDesktopManagerWrapper
    {
        /// <summary>
        /// One manager per thread, because the windows are checked from the UI thread and from the
        /// worker thread and the object is not called across apartments.
        /// </summary>
        [ThreadStatic]
        static IVirtualDesktopManager manager;

        /// <summary>
        /// True also when there is no virtual desktop manager (before Windows 10) or the window
        /// is unknown to it, so such windows count as shown.
        /// </summary>
        public bool IsWindowOnCurrentVirtualDesktop(IntPtr hWnd)
        {
            try
            {
                manager ??= (IVirtualDesktopManager)new CVirtualDesktopManager();
            }
            catch (Exception err) when (err is COMException || err is InvalidCastException)
            {
                return true;
            }
            return manager.IsWindowOnCurrentVirtualDesktop(hWnd, out int onCurrentDesktop) != 0 || onCurrentDesktop != 0;
        }
    }
}
