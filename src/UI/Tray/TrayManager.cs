/*
 * Owns the tray icon and the single tray menu, both held in static fields. Init must run first to
 * create and show the icon. After that, any mouse button press on the icon opens the menu centred
 * on the icon; the menu is created on the first press and reused afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Application = System.Windows.Application;
using NLog;
using WindowTop.Helpers;
using Icon = System.Drawing.Icon;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace WindowTop.UI.Tray
{
    public class TrayManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        private static NotifyIcon notifyIcon;
        private static TrayContextMenu trayContextMenu;

        public static void Init()
        {
            // Create notify icon
            notifyIcon = new NotifyIcon();
            
            // A missing icon resource throws InvalidOperationException, so Init fails instead of
            // creating an icon without an image.
            Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Icon.ico"))?.Stream;
            notifyIcon.Icon = new Icon(iconStream ?? throw new InvalidOperationException("Failed to load icon"));
            
            notifyIcon.Visible = true;

            notifyIcon.MouseDown += OnMouseDown;
        }

        private static void OnMouseDown(object sender, MouseEventArgs e)
        {
            // When the icon rectangle is unavailable, the cursor position becomes a zero-size
            // rectangle, so the centre computed below is the cursor itself.
            if (!NotifyIconHelper.GetIconRect(sender as NotifyIcon, out Rectangle iconRect))
            {
                log.Warn("Failed to get tray icon pos. Using alternative method");
                Win32Native.GetCursorPos(out Win32Native.POINT p);
                iconRect = new Rectangle(p.X, p.Y, 0, 0);
            }

            if (trayContextMenu == null)
                trayContextMenu = new TrayContextMenu();

            // Integer centre of the icon: a rectangle at Left 1800, Top 1040, 24 wide and 40 high
            // gives ShowAt(1812, 1060).
            trayContextMenu.ShowAt(iconRect.Left + iconRect.Width / 2, iconRect.Top + iconRect.Height / 2);
        }

        public static void HideTrayIcon()
        {
            // Does nothing when Init has not run.
            if (notifyIcon == null)
                return;

            notifyIcon.Visible = false;
        }
    }
}
