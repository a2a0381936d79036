using System;
using System.Runtime.InteropServices;

namespace WindowTop.Helpers.WinComApi
{
    /// <summary>
    /// COM interop declarations of the shell objects used by the wrappers.
    /// </summary>
    public static class WinComApiWrappers
    {
        /// <summary>
        /// The shell's virtual desktop manager (Windows 10 and later); only its first method is
        /// declared.
        /// </summary>
        [ComImport, Guid("a5cd92ff-29be-454c-8d04-d82879fb3f1b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IVirtualDesktopManager
        {
            [PreserveSig]
            int IsWindowOnCurrentVirtualDesktop(IntPtr topLevelWindow, out int onCurrentDesktop);
        }

        [ComImport, Guid("aa509086-5ca9-4c25-8f95-589d3c07b48a")]
        public class CVirtualDesktopManager
        {
        }
    }
}
