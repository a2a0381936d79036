using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WindowTop.Helpers
{
    public static class NotifyIconHelper
    {
        /// <summary>
        /// The icon's rectangle on screen as the shell reports it. NotifyIcon keeps the message
        /// window and the id it registered the icon with in private fields.
        /// </summary>
        public static bool GetIconRect(NotifyIcon icon, out Rectangle rect)
        {
            rect = Rectangle.Empty;
            NativeWindow window = typeof(NotifyIcon).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(icon) as NativeWindow;
            object id = typeof(NotifyIcon).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(icon);
            if (window == null || !(id is int iconId))
                return false;
            Win32Native.NOTIFYICONIDENTIFIER identifier = new Win32Native.NOTIFYICONIDENTIFIER
            {
                cbSize = Marshal.SizeOf(typeof(Win32Native.NOTIFYICONIDENTIFIER)),
                hWnd = window.Handle,
                uID = (uint)iconId
            };
            if (Win32Native.Shell_NotifyIconGetRect(ref identifier, out Win32Native.RECT iconRect) != 0)
                return false;
            rect = Rectangle.FromLTRB(iconRect.Left, iconRect.Top, iconRect.Right, iconRect.Bottom);
            return true;
        }
    }
}
