using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using WindowTop.Logic;
using static WindowTop.Helpers.Win32Native;

namespace WindowTop.Helpers
{
    /// <summary>
    /// Window operations built on the Win32Native calls. Each returns false, 0 or null when the
    /// underlying call fails.
    /// </summary>
    public static class Win32Wrapper
    {
        /// <summary>
        /// In the order of the shell's ABE_* edge values; Unknown when the shell gives no answer.
        /// </summary>
        public enum TaskBarLocation
        {
            Left,
            Top,
            Right,
            Bottom,
            Unknown
        }

        public static Process GetProcessByHwnd(IntPtr hWnd)
        {
            GetWindowThreadProcessId(hWnd, out uint processId);
            return processId == 0 ? null : Process.GetProcessById((int)processId);
        }

        public static uint GetWindowStyle(IntPtr hWnd) => (uint)GetWindowLong(hWnd, (int)GetWindowLongParam.GWL_STYLE);

        public static uint GetWindowExStyle(IntPtr hWnd) => (uint)GetWindowLong(hWnd, (int)GetWindowLongParam.GWL_EXSTYLE);

        /// <summary>
        /// Returns the previous extended style, 0 on failure.
        /// </summary>
        public static uint SetWindowExStyle(IntPtr hWnd, uint exStyle) => (uint)SetWindowLong(hWnd, (int)GetWindowLongParam.GWL_EXSTYLE, (int)exStyle);

        public static uint AddWindowStyle(IntPtr hWnd, uint style) => (uint)SetWindowLong(hWnd, (int)GetWindowLongParam.GWL_STYLE, (int)(GetWindowStyle(hWnd) | style));

        public static bool IsWindowTopMost(IntPtr hWnd) => (GetWindowExStyle(hWnd) & WindowStyles.WS_EX_TOPMOST) != 0;

        public static bool IsWindowMinimized(IntPtr hWnd) => (GetWindowStyle(hWnd) & WindowStyles.WS_MINIMIZE) != 0;

        public static bool WinExists(IntPtr hWnd) => IsWindow(hWnd);

        /// <summary>
        /// The alpha of a layered window; 255 when the window is not layered or has no alpha set.
        /// </summary>
        public static byte GetWindowOpacity(IntPtr hWnd)
        {
            if ((GetWindowExStyle(hWnd) & WindowStyles.WS_EX_LAYERED) == 0)
                return 255;
            return GetLayeredWindowAttributes(hWnd, out _, out byte alpha, out uint flags) && (flags & LWA_ALPHA) != 0 ? alpha : (byte)255;
        }

        /// <summary>
        /// Makes the window layered if it is not, then sets its alpha.
        /// </summary>
        public static bool SetWindowOpacity(IntPtr hWnd, byte level)
        {
            uint exStyle = GetWindowExStyle(hWnd);
            if ((exStyle & WindowStyles.WS_EX_LAYERED) == 0)
                SetWindowExStyle(hWnd, exStyle | WindowStyles.WS_EX_LAYERED);
            return SetLayeredWindowAttributes(hWnd, 0, level, LWA_ALPHA);
        }

        public static bool SetWindowOnTop(IntPtr hWnd, bool enable)
        {
            return SetWindowPos(hWnd, new IntPtr(enable ? HWND_TOPMOST : HWND_NOTOPMOST), 0, 0, 0, 0, SWP_FLAGS.SWP_NOMOVE | SWP_FLAGS.SWP_NOSIZE | SWP_FLAGS.SWP_NOACTIVATE);
        }

        /// <summary>
        /// Puts hWnd right above hWndBelowIt: after the window that is above hWndBelowIt, or at
        /// the top when there is none.
        /// </summary>
        public static bool ZOrderWindowAboveWindow(IntPtr hWnd, IntPtr hWndBelowIt)
        {
            return SetWindowPos(hWnd, GetWindow(hWndBelowIt, (uint)GetWindowCmd.GW_HWNDPREV), 0, 0, 0, 0, SWP_FLAGS.SWP_NOMOVE | SWP_FLAGS.SWP_NOSIZE | SWP_FLAGS.SWP_NOACTIVATE);
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            StringBuilder text = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            Win32Native.GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }

        public static string GetWindowClassName(IntPtr hWnd)
        {
            StringBuilder className = new StringBuilder(256);
            return GetClassName(hWnd, className, className.Capacity) == 0 ? null : className.ToString();
        }

        public static bool WinMove(IntPtr hWnd, int x, int y)
        {
            return SetWindowPos(hWnd, IntPtr.Zero, x, y, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOZORDER | SetWindowPosFlags.SWP_NOACTIVATE);
        }

        /// <summary>
        /// The top-left point that centres a window of the given size in area.
        /// </summary>
        public static POINT CalculateCenter(RECT area, RECT window)
        {
            return new POINT(area.Left + (area.Right - area.Left - (window.Right - window.Left)) / 2,
                area.Top + (area.Bottom - area.Top - (window.Bottom - window.Top)) / 2);
        }

        public static bool CenterWindow(IntPtr hWnd, IntPtr hWndRelativeTo)
        {
            RECT area = new RECT(), window = new RECT();
            if (!GetWindowRect(hWndRelativeTo, ref area) || !GetWindowRect(hWnd, ref window))
                return false;
            POINT topLeft = CalculateCenter(area, window);
            return WinMove(hWnd, topLeft.X, topLeft.Y);
        }

        /// <summary>
        /// Cloaked windows are hidden by DWM, like the frames of UWP apps left in the background.
        /// The shell also cloaks the windows of other virtual desktops; those are not counted.
        /// </summary>
        public static bool IsInvisibleWin10BackgroundAppWindow(IntPtr hWnd)
        {
            if (DwmGetWindowAttribute(hWnd, DWMWA_CLOAKED, out int cloaked, sizeof(int)) != 0 || cloaked == 0)
                return false;
            return cloaked != DWM_CLOAKED_SHELL || WindowManager.VirtualDesktopManager.IsWindowOnCurrentVirtualDesktop(hWnd);
        }

        /// <summary>
        /// True when the window under the point belongs to hWnd.
        /// </summary>
        public static bool PointIsHoveredWnd(IntPtr hWnd, POINT point) => GetAncestor(WindowFromPoint(point), GA_ROOT) == hWnd;

        public static bool RemoveWindowFromProgramSwitcher(IntPtr hWnd) => EnableWindowTaskbarButton(hWnd, false);

        /// <summary>
        /// The shell gives a visible window a taskbar button (and an Alt-Tab entry) if it has
        /// WS_EX_APPWINDOW, or if it is neither a tool window nor owned.
        /// </summary>
        public static bool IsWindowHaveTaskbarButton(IntPtr hWnd)
        {
            uint exStyle = GetWindowExStyle(hWnd);
            return IsWindowVisible(hWnd) && ((exStyle & WindowStyles.WS_EX_APPWINDOW) != 0
                || ((exStyle & WindowStyles.WS_EX_TOOLWINDOW) == 0 && GetWindow(hWnd, (uint)GetWindowCmd.GW_OWNER) == IntPtr.Zero));
        }

        /// <summary>
        /// Enabling forces a button through WS_EX_APPWINDOW, also for a window that had none;
        /// disabling makes it a tool window without WS_EX_APPWINDOW.
        /// </summary>
        public static bool EnableWindowTaskbarButton(IntPtr hWnd, bool enable)
        {
            uint exStyle = GetWindowExStyle(hWnd);
            exStyle = enable
                ? (exStyle & ~WindowStyles.WS_EX_TOOLWINDOW) | WindowStyles.WS_EX_APPWINDOW
                : (exStyle & ~WindowStyles.WS_EX_APPWINDOW) | WindowStyles.WS_EX_TOOLWINDOW;
            return SetWindowExStyle(hWnd, exStyle) != 0;
        }

        /// <summary>
        /// ShowWindow with the DWM transitions of the window turned off for the call. With
        /// onlyIfMinimized, a window that is not minimized is left as it is. False when DWM
        /// refuses, so the caller can fall back to a plain ShowWindow.
        /// </summary>
        public static bool ShowWindowNoAnimation(IntPtr hWnd, int nCmdShow, bool onlyIfMinimized)
        {
            if (onlyIfMinimized && !IsWindowMinimized(hWnd))
                return true;
            int disabled = 1;
            if (DwmSetWindowAttribute(hWnd, DWMWA_TRANSITIONS_FORCEDISABLED, ref disabled, sizeof(int)) != 0)
                return false;
            ShowWindow(hWnd, nCmdShow);
            disabled = 0;
            DwmSetWindowAttribute(hWnd, DWMWA_TRANSITIONS_FORCEDISABLED, ref disabled, sizeof(int));
            return true;
        }

        /// <summary>
        /// The extended frame bounds: the window rect without the invisible resize borders and
        /// shadow, in physical pixels.
        /// </summary>
        public static bool DwmGetWindowRect(IntPtr hWnd, ref RECT rect)
        {
            return DwmGetWindowAttribute(hWnd, DWMWA_EXTENDED_FRAME_BOUNDS, out rect, Marshal.SizeOf(typeof(RECT))) == 0;
        }

        /// <summary>
        /// The extended frame bounds scaled from the window's DPI to this process's system DPI,
        /// the coordinates GetWindowRect and SetWindowPos use here.
        /// </summary>
        public static bool DwmGetWindowRectVirtual(IntPtr hWnd, ref RECT rect)
        {
            if (!DwmGetWindowRect(hWnd, ref rect))
                return false;
            double factor = (double)GetDpiForSystem() / GetDpiForWindow(hWnd);
            rect = new RECT((int)(rect.Left * factor), (int)(rect.Top * factor), (int)(rect.Right * factor), (int)(rect.Bottom * factor));
            return true;
        }

        public static IntPtr GetPrimaryMonitorHandle() => MonitorFromPoint(new POINT(0, 0), MonitorOptions.MONITOR_DEFAULTTOPRIMARY);

        public static List<MONITORINFOEX> GetAllMonitors()
        {
            List<MONITORINFOEX> monitors = new List<MONITORINFOEX>();
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (hMonitor, hdcMonitor, lprcMonitor, dwData) =>
            {
                MONITORINFOEX monitor = new MONITORINFOEX();
                if (GetMonitorInfo(hMonitor, monitor))
                    monitors.Add(monitor);
                return true;
            }, IntPtr.Zero);
            return monitors;
        }

        /// <summary>
        /// The share of the window's area that lies on a monitor, from 0 (none, or no window) to 1.
        /// </summary>
        public static double CalculateWindowNonOffScreenSpace(IntPtr hWnd)
        {
            RECT window = new RECT();
            GetWindowRect(hWnd, ref window);
            double area = (double)(window.Right - window.Left) * (window.Bottom - window.Top);
            if (area <= 0)
                return 0;
            double onScreen = 0;
            foreach (MONITORINFOEX monitor in GetAllMonitors())
            {
                int width = Math.Min(window.Right, monitor.rcMonitor.Right) - Math.Max(window.Left, monitor.rcMonitor.Left);
                int height = Math.Min(window.Bottom, monitor.rcMonitor.Bottom) - Math.Max(window.Top, monitor.rcMonitor.Top);
                if (width > 0 && height > 0)
                    onScreen += (double)width * height;
            }
            return onScreen / area;
        }

        public static TaskBarLocation GetTaskBarLocation()
        {
            APPBARDATA data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)) };
            return SHAppBarMessage(ABM_GETTASKBARPOS, ref data) != IntPtr.Zero ? (TaskBarLocation)data.uEdge : TaskBarLocation.Unknown;
        }
    }
}
