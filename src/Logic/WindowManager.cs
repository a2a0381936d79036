using FontAwesome.WPF;
using Notifications.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using WindowTop.Helpers;
using WindowTop.Helpers.WinComApi;
using WindowTop.UI;
using WindowTop.UI.Features.ShrinkBox;
using static WindowTop.Helpers.Win32Native;
using static WindowTop.Helpers.WinComApi.WinComApiWrappers;
using static WindowTop.Helpers.WpfHelpers;
using static WindowTop.App;
using static WindowTop.Logic.WindowItem;
using static WindowTop.Settings;
using Tx = Unclassified.TxLib.Tx;

namespace WindowTop.Logic
{
    /// <summary>
    /// General window frame manager for "keeps changes through session"
    /// </summary>
    public static class WindowManager
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// List of Windows excluding our own WPF and with Settings.Values.Exclusions.IgnoredWindows
        /// </summary>
        public static List<WindowItem> Windows { get; private set; } = new List<WindowItem>();

        public static VirtualDesktopManagerWrapper VirtualDesktopManager { get; } = new VirtualDesktopManagerWrapper();

        /// <summary>
        /// The top arrow shown on the title bar of the hovered window
        /// </summary>
        public static WTToolBarArrow TopArrow { get; private set; } = null;
        public static WTToolBar ToolBarMenu { get; private set; } = null;

        static Stopwatch watch_2Sec, watch_1Sec;
        static POINT mousePos, mousePosOld;

        /// <summary>
        /// The current mouse position
        /// </summary>
        public static POINT MousePos => mousePos;

        /// <summary>
        /// The window the top arrow was last shown for
        /// </summary>
        public static WindowItem CurrentWindow { get; private set; } = null;
        static Stopwatch watch_hoverArrow;
        static bool isArrowHoverTimeReset = false;
        static Stopwatch watch_handleFailureEvents;
        static bool isToolbarEnabled = false;

        public static Dictionary<string, WindowItem.DefaultSettingsOfWindowProcess> WindowSettingsPerProcess { get; private set; } = new Dictionary<string, WindowItem.DefaultSettingsOfWindowProcess>();

        public static void Init()
        {
            log.Info("Init()");
            TopArrow = new WTToolBarArrow();
            ToolBarMenu = new WTToolBar(false);
            mousePos = new POINT();
            mousePosOld = new POINT();
            watch_hoverArrow = new Stopwatch();
            watch_handleFailureEvents = Stopwatch.StartNew();
            var windows = Windows;
            // The toolbar and arrow are created first, because the scan compares every handle
            // against their Hwnd values. Hidden windows are included, and OnWindowAdded runs for
            // each, because it recovers the shrink boxes lost by an earlier run.
            GetNewWindowsAndRefreshZOrders(ref windows, true, false, true);
            isToolbarEnabled = Settings.Values.ToolBar.Enabled;
            watch_2Sec = Stopwatch.StartNew();
            watch_1Sec = Stopwatch.StartNew();
        }

        public static void RefreshFromSettings()
        {
            // show toolbar depending on the setting
            Application.Current.Dispatcher.Invoke(() =>
            {
                ToolBarMenu.LoadSettings();
            });
        }

        /// <summary>
        /// Clear all the monitored windows
        /// </summary>
        public static void ClearAllWindows()
        {
            if (Windows == null) return;
            // The list itself is used as the lock that every method here shares for reading or
            // changing it.
            lock (Windows)
            {
                foreach (var wnd in Windows)
                {
                    wnd.OnWindowUnlisted();
                }
                Windows.Clear();
            }
        }

        /// <summary>
        /// Sorts the window items by ZOrder.
        /// </summary>
        /// <returns>
        /// If sorted, false otherwise
        /// </returns>
        public static bool SortWindowItemsByZOrder()
        {
            var sorted = false;
            Windows.Sort((item1, item2) =>
            {
                // The flag is set whenever the comparer finds any pair in ascending order. That
                // says nothing about whether items actually moved, so the return value is only a
                // rough hint.
                var comparison = item1.ZOrder.CompareTo(item2.ZOrder);
                if (comparison < 0) sorted = true;
                return comparison;
            });
            return sorted;
        }

        /// <summary>
        /// Refreshes the ZOrders of the windows list preserving the same instances. This method also 
        /// inserts new windows.
        /// </summary>
        public static void GetNewWindowsAndRefreshZOrders(ref List<WindowItem> windows, bool filterIgnoredWindows = true, bool skipInVisibleWindows = true, bool processWindowAdded = true)
        {
            var hwnd = Win32Native.GetTopWindow(IntPtr.Zero);
            var zIndex = 0;

            // zIndex counts every handle walked, including skipped ones, so ZOrder values keep
            // their relative order but have gaps. GetTopWindow starts with the front-most window,
            // so a lower ZOrder means nearer the front.
            for (; hwnd != IntPtr.Zero; hwnd = GetWindow(hwnd, (uint)GetWindowCmd.GW_HWNDNEXT), zIndex++)
            {
                // By default hidden windows are skipped. Init turns this off so hidden windows are
                // listed too, and UpdateWindowsList later removes any that are not in shrink mode.
                if (skipInVisibleWindows && (!IsWindowVisible(hwnd) || Win32Wrapper.IsInvisibleWin10BackgroundAppWindow(hwnd))) // skip windows not visible or invisible UWP background process
                {
                    continue;
                }
                if (hwnd == ToolBarMenu.Hwnd || hwnd == TopArrow.Hwnd)
                {
                    continue;
                }

                var title = Win32Wrapper.GetWindowText(hwnd);
                // Shrink boxes are recognised by this window title and skip every title, class and
                // style filter below. Any other title that is empty or matches one of the app's
                // own window titles is dropped.
                if (title != "WINDOWTOP_SHRINK_GUI")
                {
                    if (string.IsNullOrEmpty(title))
                    {
                        continue;
                    }

                    if (title == "Program Manager")
                    {
                        continue;
                    }
                    if (title == "WINDOWTOP_TRAY_CONTEXT_MENU")  // exclude the tray context menu
                    {
                        continue;
                    }
                    if (title == "WINDOWTOP_TOAST_WINDOW")  // exclude the toast window
                    {
                        continue;
                    }
                    if (title == "WINDOWTOP_TOOLBAR_MENU")  // exclude the toolbar
                    {
                        continue;
                    }

                    // Even not shrink mode, lets check if the window classes aren't from any of application most known controls (unharmful controls for windows rendering events)
                    if (Win32Wrapper.GetWindowClassName(hwnd) is string retClassName)
                    {
                        switch (retClassName)
                        {
                            case "Button":                  // Comum button or checkbox 
                            case "ComboBoxEx32":            // Comum combobox
                            case "ComboBox":                // A combobox including checkbox and text
                            case "Edit":                    // A comum text input box
                            case "SysLink":                 // A comum link
                            case "Static":                  // A comum label
                            case "SysIPAddress32":          // A comum IP address input box
                            case "SysHeader32":             // A comum table control be part of a SysListView32 control
                            case "SysListView32":           // A comum list view
                            case "ListBox":                 // A comum list box with items selectable
                            case "#32768":                  // A comum contextmenu - it means that a X is inside a parent app as a context menu
                            case "msctls_progress32":       // A comum progress bar
                            case "RichEdit":                // A comum rich text box
                            case "RichEdit20A":             // A comum rich text box
                            case "RichEdit20W":             // A comum rich text box
                            case "RichEdit50W":             // A comum rich text box
                            case "ScrollBar":               // A comum horizontal or vertial scrollbar - also used to get horizontal top scrollbars by some apps
                            case "msctls_trackbar32":       // A comum slider control
                            case "msctls_updown32":         // A tiny mother box which typically contains a spin and an edit control - seems to be part of a native UI framework used in older Windows OSes
                            case "msctls_statusbar32":      // A comum status bar
                            case "SysTabControl32":         // A comum tab control
                            case "ToolbarWindow32":         // A comum toolbar
                            case "tooltips_class32":        // The goal ones - internal message pop-ups
                            case "#32774":                  // The small UWP pop-up messages (used on old OS by several apps)
                            case "ReBarWindow32":           // The container for toolbars on the top, seems to be a part of a native UI framework probably only used by Explorer on old OSes
                            case "SysTreeView32":           // A comum tree view used by some apps like TreeSize
                            case "SysDragImage":            // Some app internal drag and drop message tooltip
                            case "Windows.UI.Core.CoreWindow":
                                continue;
                        }
                    }

                    // Windows visible should have at least one of these styles to be a valid appframe
                    var styles = GetWindowLong(hwnd, (int)GetWindowLongParam.GWL_STYLE);
                    const uint WS_BORDER = 0x00800000, WS_CAPTION = 0x00C00000, WS_OVERLAPPED = 0x00000000, WS_THICKFRAME = 0x00040000, WS_SYSMENU = 0x00080000, WS_MAXIMIZEBOX = 0x00010000;
                    // WS_OVERLAPPED is zero, so its test is always true and adds nothing. A window
                    // is dropped only when none of the other five style bits are set.
                    if ((styles & WS_BORDER) == 0 && (styles & WS_CAPTION) == 0 && (styles & WS_OVERLAPPED) == 0 && (styles & WS_THICKFRAME) == 0 && (styles & WS_SYSMENU) == 0 && (styles & WS_MAXIMIZEBOX) == 0)
                    {
                        continue;
                    }
                }

                var window = windows.Find(x => x.Hwnd == hwnd);

                if (window != null)
                {
                    // If window was already listed, just update its ZOrder
                    window.ZOrder = zIndex;
                }
                else
                {
                    // A shrink box can only be matched to its parent once the parent is already in
                    // the list. If no listed window owns this handle, it is skipped here and tried
                    // again on a later scan.
                    if (title == "WINDOWTOP_SHRINK_GUI")
                    {
                        //Get the parent
                        WindowItem parentWindowItem = null;
                        foreach (WindowItem item in windows)
                        {
                            if (item.ShrinkManagerItem?.ShrinkBoxItem?.Hwnd == hwnd)
                            {
                                parentWindowItem = item;
                            }
                        }
                        if (parentWindowItem == null)
                        {
                            log.Error("Can't find the parent window of this shrink box");
                            continue;
                        }
                        // A shrink box is listed as its own WindowItem linked to its parent
                        // window, with -1 passed where other windows pass their measured opacity.
                        // It bypasses the title, class and style filters above.
                        window = new WindowItem(hwnd, parentWindowItem, -1);
                    }
                    else
                    {
                        var opacity = Win32Wrapper.GetWindowOpacity(hwnd);
                        var isShrinkSetted = GetProp(hwnd, "PROP_WINDOWTOP_SHRINK_ENABLED") != IntPtr.Zero;
                        // Windows that are fully transparent or already have WS_EX_TRANSPARENT are
                        // skipped, unless they carry the shrink property. That property keeps a
                        // window that was put in shrink mode listed even while it is hidden this
                        // way.
                        if (!isShrinkSetted && (opacity == 0 || (Win32Wrapper.GetWindowExStyle(hwnd) & (int)WindowOptions.WS_EX_TRANSPARENT) != 0))
                        {
                            continue;
                        }

                        // Skip if the window process is in the ignore list. This comes first, since
                        // a new WindowItem applies the program's saved effects.
                        if (filterIgnoredWindows && Settings.Values.Exclusions.ShouldBeIgnored(Win32Wrapper.GetProcessByHwnd(hwnd)?.ProcessName + ".exe"))
                        {
                            continue;
                        }

                        window = new WindowItem(hwnd, null, opacity, isShrinkSetted);
                    }

                    window.ZOrder = zIndex;
                    windows.Add(window);

                    // Only newly listed windows get this call; windows already in the list only
                    // have their ZOrder refreshed, so it runs once per window while it stays
                    // listed.
                    if (processWindowAdded)
                    {
                        window.OnWindowAdded();
                    }
                    log.Info("Added new WindowItem \"{0}\"", title);
                }
            }
        }

        /// <summary>
        /// Updates the monitored window list to remove any closed, invisible or moded windows and add new ones
        /// </summary>
        public static void UpdateWindowsList()
        {
            lock (Windows)
            {
                // Remove the windows that aren't visible anymore
                var i = 0;
                // An index loop is used because items are removed while walking the list. After
                // RemoveAt, i is not increased, so the item that moves into slot i is checked
                // next.
                while (i < Windows.Count)
                {
                    var wnd = Windows[i];
                    // remove windows that aren't visible
                    var removeItem = !Win32Wrapper.WinExists(wnd.Hwnd) // Is it still open?
                        || (!wnd.IsShrinkMode && (!IsWindowVisible(wnd.Hwnd) || Win32Wrapper.IsInvisibleWin10BackgroundAppWindow(wnd.Hwnd))); // Or not FORCED ON SHRINK MODE
                    if (removeItem)
                    {
                        log.Info("Removing WindowItem " + wnd.GetTitleWithProcessName());
                        wnd.OnWindowUnlisted();
                        Windows.RemoveAt(i);
                        continue;
                    }
                    i++;
                }

                // Get new windows
                var windows = Windows;
                // New windows are added while the lock is still held, so no other caller sees the
                // list between the removal and the rescan.
                GetNewWindowsAndRefreshZOrders(ref windows);
            }
        }

        public static void ProcessWindows()
        {
            // Mouse move detection
            GetCursorPos(out mousePos);

            // If the mouse moved, make necessary updates
            if (mousePos.X != mousePosOld.X || mousePos.Y != mousePosOld.Y)
            {
                mousePosOld = mousePos;
            }

            var skipProcessing = false;

            // =========== Process the top arrow states ==========
            #region
            if (TopArrow.IsDragging)
            {
                skipProcessing = true;

                // Hide the toolbar if the top arrow is dragged
                if (ToolBarMenu.IsShown)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ToolBarMenu.HideToolBar();
                    });
                }
            }
            var isWindowArrowHovered = TopArrow.IsShown && Win32Wrapper.PointIsHoveredWnd(TopArrow.Hwnd, mousePos);
            if (isWindowArrowHovered || TopArrow.IsContextMenuOpen)
            {
                skipProcessing = true;
            }
            #endregion

            // Check if there is any window that wasn't detected after an OS DWM resolution change only
            var watchTimespan = watch_handleFailureEvents.Elapsed.TotalMilliseconds;
            // Failure handling runs at most once every 2500 ms. The stopwatch is restarted only
            // after every window has been handled in this pass.
            var handleFailureEvent = watchTimespan >= 2500;

            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    // Handles window changes for shrink mode. For models manipulated by shrink mode, there is no need to process
                    if (!windowItem.IsShrinkMode && !windowItem.ShrinkStateChanging)
                    {
                        // Update windows
                        windowItem.UpdateWinInfoProperties();

                        if (isToolbarEnabled && !skipProcessing)
                        {
                            // The hover zone is a strip as tall as the arrow, running along the
                            // top edge of the window. The first window in list order that passes
                            // this test wins, so the order of the list decides which overlapping
                            // window gets the arrow.
                            if (mousePos.Y >= windowItem.Y &&
                                mousePos.Y <= windowItem.Y + TopArrow.YSize &&
                                mousePos.X >= windowItem.X &&
                                mousePos.X <= windowItem.X + windowItem.XSize
                            )
                            {
                                // Click-through windows do not receive the mouse, so the point
                                // test would fail on them. They are accepted on position alone.
                                if (Win32Wrapper.PointIsHoveredWnd(windowItem.Hwnd, mousePos) || windowItem.IsClickThrough) // If it's in cursor positon
                                {
                                    CurrentWindow = windowItem; // Save for use different threads
                                    skipProcessing = true;
                                    RunInUiThread(new Action(() =>
                                    {
                                        TopArrow.WindowItem = windowItem; // Switch windows
                                        TopArrow.SyncPosition();
                                        if (!TopArrow.IsShown) // Show the arrow everytime that a window is found to not have issues with non-mouse-event position changes
                                            TopArrow.ShowArrow();
                                    }), false, 1000);
                                    // The break would skip failure handling for this and the
                                    // later windows, so it runs for them here before the
                                    // stopwatch is restarted below.
                                    if (handleFailureEvent)
                                        foreach (var laterWindow in Windows.SkipWhile(w => w != windowItem))
                                            laterWindow.HandleFailuresEvents();
                                    break; // finish for each detection
                                }
                            }
                        }
                        windowItem.Process();
                    }
                    // Handle failure events periodically - the window can be lost, we should care about these
                    if (handleFailureEvent)
                        windowItem.HandleFailuresEvents();
                }

                if (handleFailureEvent)
                    watch_handleFailureEvents.Restart();

            }

            // ================= Check the arrow toolbar majority window state =================
            if (skipProcessing)
            {
                if (isWindowArrowHovered
                             && !TopArrow.IsDragging
                             && !TopArrow.IsContextMenuOpen)
                {
                    // The hover timer restarts only when the hover begins. The toolbar opens after
                    // the pointer has stayed on the arrow for 500 ms without a break.
                    if (!isArrowHoverTimeReset)
                    {
                        watch_hoverArrow.Restart();
                        isArrowHoverTimeReset = true;
                    }

                    if (watch_hoverArrow.Elapsed.TotalMilliseconds >= 500
                        && (!ToolBarMenu.IsShown || ToolBarMenu.WindowItem != CurrentWindow))
                    {
                        RunInUiThread(new Action(() =>
                        {
                            if (ToolBarMenu.WindowItem != CurrentWindow)
                                ToolBarMenu.WindowItem = CurrentWindow;
                            ToolBarMenu.ShowToolBar();
                        }), false, 1000);
                    }
                }
                else
                    isArrowHoverTimeReset = false;
                // While the arrow is in use, the early return keeps the arrow from being hidden
                // below.
                return;
            }
            // Any pass where nothing skips processing ends the hover run, so the 500 ms delay
            // starts over next time.
            isArrowHoverTimeReset = false;

            if (TopArrow.IsShown)
            {
                RunInUiThread(new Action(() =>
                {
                    TopArrow.HideArrow();
                }), false, 1000);
                // This is cleared right away on this thread, while the hide call queued above may
                // run later.
                TopArrow.WindowItem = null;
            }
        }

        public static void DisableToolbarMenu(bool saveSettings, bool showNotification = true)
        {
            // EnableDisableToolbar calls these methods while it already holds this lock. Monitor
            // locks can be re-entered by the same thread, so the nested lock is allowed.
            lock (Instance)
            {
                isToolbarEnabled = false;
                if (saveSettings)
                {
                    Settings.Values.ToolBar.Enabled = isToolbarEnabled;
                }

                if (showNotification)
                {
                    Instance.ToastManager.Show(
                        NotificationType.Information,
                        title: Tx.T("Toolbar disabled"),
                    message: Tx.T("The toolbar will no longer show when moving the mouse to the title bar of windows"));
                }
            }
        }

        public static void EnableToolbarMenu(bool saveSettings, bool showNotification = true)
        {
            lock (Instance)
            {
                isToolbarEnabled = true;
                if (saveSettings)
                {
                    Settings.Values.ToolBar.Enabled = isToolbarEnabled;
                }

                if (showNotification)
                {
                    Instance.ToastManager.Show(
                        NotificationType.Information,
                        title: Tx.T("Toolbar enabled"),
                    message: Tx.T("The toolbar will now show when moving the mouse to the title bar of windows"));
                }
            }
        }

        public static void EnableDisableToolbar()
        {
            lock (Instance)
            {
                if (isToolbarEnabled)
                {
                    DisableToolbarMenu(false, false);
                }
                else
                {
                    EnableToolbarMenu(false, false);
                }
            }
        }

        public static void AllWinsEnableClickThrough()
        {
            var winCount = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    // Click-through is turned on only for windows already in opacity mode.
                    if (windowItem.IsOpacityMode && !windowItem.IsClickThrough)
                    {
                        windowItem.OpacitySetClickThrough(true);
                        winCount++;
                    }
                }
            }
            Instance.ToastManager.Show(
                NotificationType.Success,
                title: Tx.T("Click-Through enabled"),
                message: string.Format(Tx.T("Click Through mode enabled for X windows"), winCount));
        }

        public static void AllWinsDisableClickThrough()
        {
            var winCount = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    if (windowItem.IsClickThrough)
                    {
                        windowItem.OpacitySetClickThrough(false);
                        winCount++;
                    }
                }
            }
            Instance.ToastManager.Show(
                NotificationType.Success,
                title: Tx.T("Click-Through disabled"),
                message: string.Format(Tx.T("Click Through mode disabled for X windows"), winCount));
        }

        public static void AllNonMinimizedWinsShrink()
        {
            var winCount = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    // Only top-level windows are counted here, so shrink boxes, windows that are
                    // already minimised and windows that are already shrunk are left out. The
                    // toast shows the count even when it is zero.
                    if (windowItem.ShrinkParentWindow == null && !windowItem.IsMinimized() && !windowItem.IsShrinkMode)
                    {
                        windowItem.ShrinkWindow();
                        winCount++;
                    }
                }
            }
            Instance.ToastManager.Show(
                NotificationType.Success,
                title: Tx.T("Shrink mode enabled"),
                message: string.Format(Tx.T("Enabled Shrink for X windows"), winCount));
        }

        /// <summary>
        /// Toggles the state of the set top flag of the active window item
        /// </summary>
        public static void ActiveWinToggleSetTop()
        {
            lock (Windows)
            {
                var windowItem = GetActiveWindow();
                if (windowItem == null) return;

                if (windowItem.IsSetTopMode)
                {
                    windowItem.SetTop(false, true);
                    if (Settings.Values.Features.SetTop.ShowToggledHotKeyNotification)
                    {
                        Instance.ToastManager.Show(
                            type: NotificationType.Success,
                            title: Tx.T("Set Top disabled"),
                            message: string.Format(Tx.T("Unset on top window X"), windowItem.GetTitleWithProcessName()));
                    }
                }
                else
                {
                    windowItem.SetTop(true, true);
                    if (Settings.Values.Features.SetTop.ShowToggledHotKeyNotification)
                    {
                        Instance.ToastManager.Show(
                            type: NotificationType.Success,
                            title: Tx.T("Set Top enabled"),
                            message: string.Format(Tx.T("Set on top window X"), windowItem.GetTitleWithProcessName()));
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the state of the click through flag of the window below the mouse or the active window
        /// </summary>
        public static void ActiveWinToggleClickThrough()
        {
            lock (Windows)
            {
                WindowItem winItemWithMouseInCursorIn = null;

                // Get window item that got cursor inside
                foreach (var windowItem in Windows)
                {
                    if (windowItem.IsClickThrough)
                    {
                        if (MousePos.X >= windowItem.X &&
                            MousePos.X <= windowItem.X + windowItem.XSize &&
                            MousePos.Y >= windowItem.Y &&
                            MousePos.Y <= windowItem.Y + windowItem.YSize)
                        {
                            winItemWithMouseInCursorIn = windowItem;
                            break;
                        }
                    }
                }

                // A click-through window under the pointer takes priority, because the
                // click-through window cannot take focus to become the foreground window.
                // Otherwise the foreground window is used.
                var windowItem2 = winItemWithMouseInCursorIn != null ? winItemWithMouseInCursorIn : GetActiveWindow();
                if (windowItem2 == null) return;

                Action notificationAction = null;
                if (windowItem2.IsClickThrough)
                {
                    if (Settings.Values.Features.OpacityMode.ShowClickThroughToggledHotKeyNotification)
                    {
                        notificationAction = new Action(() => Instance.ToastManager.Show(
                            type: NotificationType.Success,
                            title: Tx.T("Click Through mode disabled"),
                            message: string.Format(Tx.T("Click Through mode disabled for window X"), windowItem2.GetTitleWithProcessName())
                        ));
                    }
                    windowItem2.OpacitySetClickThrough(false, notificationAction);
                }
                else
                {
                    if (Settings.Values.Features.OpacityMode.ShowClickThroughToggledHotKeyNotification)
                    {
                        notificationAction = new Action(() => Instance.ToastManager.Show(
                                type: NotificationType.Success,
                                title: Tx.T("Click Through mode enabled"),
                                message: string.Format(Tx.T("Click Through mode enabled for window X"), windowItem2.GetTitleWithProcessName())
                            ));
                    }
                    windowItem2.OpacitySetClickThrough(true, notificationAction);
                }
            }
        }


        /// <summary>
        /// Toggles the state of the set glass flag of the active window item
        /// </summary>
        public static void ActiveWinToggleSetGlass()
        {
            lock (Windows)
            {
                var windowItem = GetActiveWindow();
                if (windowItem == null) return;

                if (windowItem.IsGlassMode)
                {
                    windowItem.DisableGlassMode(null, true);
                }
                else if (!ActivationManager.IsFullVersion)
                {
                    // Glass is a full-version feature, as on the toolbar.
                    UI.Dialogs.Helpers.YesNoDialog.ShowNotActivatedYesNoDialog();
                }
                else
                {
                    windowItem.EnableGlassMode(null, null, false, true);
                }
            }
        }


        /// <summary>
        /// Toggles the state of the set opacity flag of the active window item
        /// </summary>
        public static void ActiveWinToggleSetOpacity()
        {
            lock (Windows)
            {
                var windowItem = GetActiveWindow();
                if (windowItem == null) return;

                if (windowItem.IsOpacityMode)
                {
                    windowItem.DisableOpacity(null, true);
                }
                else
                {
                    windowItem.EnableOpacity();
                }
            }
        }

        /// <summary>
        /// Toggles the state of the set dark flag of the active window item
        /// </summary>
        public static void ActiveWinToggleSetDark()
        {
            lock (Windows)
            {
                var windowItem = GetActiveWindow();
                if (windowItem == null) return;

                if (windowItem.IsDarkMode)
                {
                    windowItem.DisableDarkMode(null, true);
                }
                else
                {
                    windowItem.EnableDarkMode();
                }
            }
        }

        /// <summary>
        /// Toggles the state of the set shrink flag of the active window item
        /// </summary>
        public static void ActiveWinToggleShrink()
        {
            lock (Windows)
            {
                var windowItem = GetActiveWindow();
                if (windowItem == null) return;

                // If windowItem is a shrink box, get its parent window
                if (windowItem.ShrinkParentWindow != null)
                {
                    windowItem = windowItem.ShrinkParentWindow;
                }

                if (windowItem.IsShrinkMode)
                {
                    windowItem.UnShrinkWindow();
                }
                else
                {
                    windowItem.ShrinkWindow();
                }
            }
        }

        /// <summary>
        /// Toggles the mouse interaction of the shrink box below the mouse
        /// </summary>
        public static void ActiveShrinkToggleMouseInteract()
        {
            lock (Windows)
            {
                // This only acts when the window under the pointer is a shrink box. Its parent
                // window owns the shrink manager.
                var windowItem = GetWindowBelowMouse()?.ShrinkParentWindow;

                var shrinkManager = windowItem?.ShrinkManagerItem;
                if (shrinkManager == null) return;

                if (shrinkManager.IsMouseInteract)
                {
                    shrinkManager.DisableMouseInteract();
                }
                else
                {
                    shrinkManager.EnableMouseInteract();
                }
            }
        }


        /// <summary>
        /// Minimize shranked windows
        /// </summary>
        public static void MinimizeShrankWindows(WindowItem exceptItem = null)
        {
            int cont = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    if (windowItem.IsShrinkMode)
                    {
                        // Windows are compared by handle, so an exceptItem that wraps the same
                        // window still matches even if it is a different WindowItem object.
                        if (exceptItem == null || exceptItem.Hwnd != windowItem.Hwnd)
                        {
                            windowItem.MinimizeWindow();
                            cont++;
                        }
                    }
                }
            }
            if (cont == 0)
            {
                Instance.ToastManager.ShowNotification(Tx.T("Nothing to minimize"));
                return;
            }
            Instance.ToastManager.Show(type: NotificationType.Success,
                title: "",
                message: $"{Tx.T("Minimized")} {cont} {Tx.T("windows")}");
        }

        /// <summary>
        /// Does an management request to untop all windows
        /// </summary>
        public static void UnTopAllWindows()
        {
            log.Info("Untop all windows event");
            // Untop every
            int i = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    // Only windows that the user set on top are counted. Windows that are on top
                    // for another reason are left as they are.
                    if (windowItem.ShrinkParentWindow == null && windowItem.IsSetTopMode && windowItem.IsTopByUser)
                    {
                        windowItem.SetTop(false, true);
                        i++;
                    }
                }
            }
            if (i > 0)
            {
                Instance.ToastManager.Show(type: NotificationType.Success,
                    title: string.Format(Tx.T("windows were untoped"), i),
                    message: string.Format(Tx.T("Successfully disabled SET-TOP mode for X windows"), i));
                return;
            }
            Instance.ToastManager.Show(type: NotificationType.Information,
                    title: Tx.T("Nothing was changed"),
                    message: Tx.T("Nothing to change_ no window was set on top before"));

        }

        /// <summary>
        /// Does an management request to unshrink all windows
        /// </summary>
        public static void UnShrinkAllWindows()
        {
            log.Info("Unshrink all windows event");
            // Unshrink every
            int i = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    if (windowItem.IsShrinkMode)
                    {
                        windowItem.UnShrinkWindow();
                        i++;
                    }
                }
            }
            if (i > 0)
            {
                Instance.ToastManager.Show(type: NotificationType.Success,
                    title: string.Format(Tx.T("Shrink mode disabled for X windows"), i),
                    message: string.Format(Tx.T("Successfully disabled Shrink mode for X windows"), i));
                return;
            }
            Instance.ToastManager.Show(type: NotificationType.Information,
                    title: Tx.T("Nothing was changed"),
                    message: Tx.T("Nothing to change_ no window was shrank before"));

        }

        /// <summary>
        /// Does an management request to minimize all windows
        /// </summary>
        public static void MinimizeAllWindows()
        {
            log.Info("Minimize all windows event");
            // Minimize every
            int i = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    // Shrunk windows and their boxes are left out; MinimizeAllShrunkWindows and
                    // MinimizeShrankWindows handle those.
                    if (!windowItem.IsShrinkMode && windowItem.ShrinkParentWindow == null && !windowItem.IsMinimized())
                    {
                        windowItem.MinimizeWindow();
                        i++;
                    }
                }
            }
            if (i > 0)
            {
                Instance.ToastManager.Show(type: NotificationType.Success,
                    title: string.Format(Tx.T("windows minimized"), i),
                    message: $"{Tx.T("Minimized")} {i} {Tx.T("windows")}");
                return;
            }
            Instance.ToastManager.Show(type: NotificationType.Information,
                    title: Tx.T("Nothing was changed"),
                    message: Tx.T("Nothing to change_ all windows are already minimized"));

        }

        /// <summary>
        /// Does an management request to minimize all shrunk windows
        /// </summary>
        public static void MinimizeAllShrunkWindows()
        {
            log.Info("Minimize all shrunk windows event");
            // Minimize every only shrink
            int i = 0;
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    if (windowItem.IsShrinkMode)
                    {
                        windowItem.MinimizeWindow();
                        i++;
                    }
                }
            }
            if (i > 0)
            {
                Instance.ToastManager.Show(type: NotificationType.Success,
                    title: $"{i} {Tx.T("windows minimized")}",
                    message: Tx.T("Minimized only windows that had shrink mode enabled"));
                return;
            }
            Instance.ToastManager.Show(type: NotificationType.Information,
                    title: Tx.T("Nothing was changed"),
                    message: Tx.T("Nothing to change_ none of the windows have shrink mode enabled"));

        }
        /// <summary>
        /// Call this method on application activation state changed
        /// </summary>
        public static void OnActivationStateChanged()
        {
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    windowItem.OnActivationStateChanged();
                }
            }
            if (ToolBarMenu != null) ToolBarMenu.LoadSettings();
        }


        /// <summary>
        /// User changed some shrink feature setting
        /// </summary>
        public static void OnShrinkSettingsChanged()
        {
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    windowItem.OnShrinkSettingsChanged();
                }
            }
        }


        /// <summary>
        /// Gets the target index on the list of windows of the window matching the passed HWND.
        /// </summary>
        /// <param name="hwnd">Handle of the window to look for.</param>
        /// <returns>
        /// Valid array index of the found element, -1 if not found.
        /// </returns>
        public static int FindWindowIndexByHwnd(IntPtr hwnd)
        {
            // This loop takes no lock, so callers must already hold the lock on Windows.
            for (var i = 0; i < Windows.Count; i++)
            {
                if (Windows[i].Hwnd == hwnd) return i;
            }
            return -1;
        }

        /// <summary>
        /// Gets the window that is on the top
        /// </summary>
        /// <returns>
        /// The window item of the foreground window. Returns <c>null</c> if the foreground window didn't match a window on the list.
        /// </returns>
        public static WindowItem GetActiveWindow()
        {
            var active = GetForegroundWindow();
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    if (windowItem.Hwnd == active)
                    {
                        return windowItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the window closest to the mouse (front-most).
        /// </summary>
        public static WindowItem GetWindowBelowMouse()
        {
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    if (Win32Wrapper.PointIsHoveredWnd(windowItem.Hwnd, mousePos))
                    {
                        return windowItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The exclusion mode feature has been updated during runtime. We should remove now non-necessary windows from manage by WindowTop.
        /// </summary>
        public static void OnExclusionModeUpdated()
        {
            lock (Windows)
            {
                switch (Settings.Values.Exclusions.ExclusionMode)
                {
                    case ExclusionsType.ExclusionModeType.BlackList:
                        foreach (var item in Settings.Values.Exclusions.Items)
                        {
                            for (var i = 0; i < Windows.Count;)
                            {
                                // This removes windows whose process name exactly matches a
                                // blacklist entry. It uses the same index loop as
                                // UpdateWindowsList, so the next item is not skipped after a
                                // removal.
                                if (item == Windows[i].ProcessName)
                                {
                                    Windows[i].OnWindowUnlisted();
                                    Windows.RemoveAt(i);
                                }
                                else
                                {
                                    ++i;
                                }
                            }
                        }
                        break;
                    case ExclusionsType.ExclusionModeType.WhiteList:
                        // all windows are excluded now, so remove all
                        ClearAllWindows();
                        break;
                }
            }
        }

        /// <summary>
        /// The feature has been changed - update window buttons
        /// </summary>
        public static void OnHighLightOptionUpdated()
        {
            lock (Windows)
            {
                foreach (var windowItem in Windows)
                {
                    if (Settings.Values.Features.SetTop.HighLight)
                    {
                        windowItem.EnableHighlighter();
                    }
                    else
                    {
                        windowItem.DisableHighlighter();
                    }
                }
            }
        }

        /// <summary>
        /// Call this method once the user changed default opacity values
        /// </summary>
        public static void OnDefaultOpacityChanged()
        {
            if (WindowSettingsPerProcess.Count > 0)
            {
                foreach (var item in WindowSettingsPerProcess)
                {
                    // This overwrites the opacity level saved for every process with the new
                    // default, so any per-process changes are lost.
                    WindowSettingsPerProcess[item.Key].OpacityLevel = Settings.Values.Features.OpacityMode.OpacityLevel;
                }
            }
        }


        public static void Process()
        {
            // Get update items each 1 seconds, but you need to reset the stopwatch each action
            if (watch_1Sec.Elapsed.TotalSeconds >= 1)
            {
                lock (Windows)
                {
                    foreach (WindowItem item in Windows)
                    {
                        item.EnsureState();
                        // Always, no matter if the feature is disabled
                        item.ProcessHighlighterFeature();
                        item.ProcessShrinkFeature();
                    }
                }

                // Reset the stopwatch EACH time that the window code ends its processing                       
                watch_1Sec.Restart();
            }


            // Get update items each 2 seconds
            if (watch_2Sec.Elapsed.TotalSeconds >= 2)
            {
                // The list is rebuilt before anchors are processed, so closed windows are already
                // gone and new ones are already present.
                UpdateWindowsList();
                if (Settings.Values.Features.Anchor.Enabled && ActivationManager.IsFullVersion)
                {
                    lock (Windows)
                    {
                        // The list is sorted first, so the index passed to ProcessAnchorVisibility
                        // follows z-order and anchorCount counts anchors from front to back.
                        SortWindowItemsByZOrder();
                        Int32 anchorCount = 0;
                        for (int i = 0; i < Windows.Count; i++)
                        {
                            Windows[i].ProcessAnchorVisibility(i, ref anchorCount);
                        }
                        // Handle anchor transparency only if there are anchors... Extra check, but it makes sense
                        if (Settings.Values.Features.Anchor.DynamicOpacity && anchorCount > 0)
                        {
                            ProcessAnchorsTransparencies(anchorCount);
                        }
                    }
                }
                // Reset the stopwatch EACH time that the window code ends its processing                       
                watch_2Sec.Restart();
            }

            // Get update values on every call
            ProcessWindows();
        }

        private static void ProcessAnchorsTransparencies(Int32 anchorCount)
        {
            Int32 anchorPosition = 0;
            // This runs while Process still holds the lock on Windows.
            foreach (WindowItem winItem in WindowManager.Windows)
            {
                if (winItem.IsShowingAnchor())
                {
                    anchorPosition++;
                    // The first anchor in z-order gets full opacity, and later ones step down
                    // toward MinimumOpacity. For example, with 4 anchors and a minimum of 0.2, the
                    // values are 1.0, 0.8, 0.6 and 0.4. The last anchor never reaches the minimum
                    // itself.
                    double opacity = ((double)(anchorCount - (anchorPosition - 1)) / (double)anchorCount) * (1d - Settings.Values.Features.Anchor.MinimumOpacity) + Settings.Values.Features.Anchor.MinimumOpacity;
                    // This caps the value if MinimumOpacity is set above 1.
                    if (opacity > 1d) opacity = 1d;
                    winItem.AnchorItem.EnsureOpacity(opacity);
                }
            }
        }


        public static void OnWindowsZOrderChanged()
        {
            lock (Windows)
            {
                var windows = Windows;
                // The rescan assigns a new ZOrder to each window, and the sort then puts the list
                // in that order. The sort must come second or it would use the old values.
                WindowManager.GetNewWindowsAndRefreshZOrders(ref windows);
                SortWindowItemsByZOrder();
            }
        }

        public static void OnAnchorFeatureDisabled()
        {
            // Run outside of the UI thread
            EnsureRunNotInUiThread(new Action(() =>
            {
                lock (Windows)
                {
                    foreach (WindowItem winItem in WindowManager.Windows)
                    {
                        if (winItem.AnchorItem != null)
                        {
                            winItem.DisableAnchorItem();
                        }
                    }
                }
            }), true);
        }

        public static void OnAnchorDynamicOpacityDisabled()
        {
            lock (Windows)
            {
                foreach (WindowItem winItem in WindowManager.Windows)
                {
                    winItem.AnchorItem?.EnsureOpacity(1);
                }
            }
        }

        public static void OnShrinkAutoPositionChanged()
        {
            lock (Windows)
            {
                foreach (WindowItem winItem in WindowManager.Windows)
                {
                    if (winItem.ShrinkManagerItem != null)
                    {
                        if (Settings.Values.Features.Shrink.AutoPosition)
                            winItem.ShrinkManagerItem.EnableAutoPosition();
                        else
                            winItem.ShrinkManagerItem.DisableAutoPosition();
                    }
                }
            }
        }

        public static void OnAnchorSizesChanged()
        {
            lock (Windows)
            {
                foreach (WindowItem winItem in WindowManager.Windows)
                {
                    winItem.AnchorItem?.LoadUiConfiguration();
                }
            }
        }

        public static void OnAnchorAutoMoveEnabled()
        {
            lock (Windows)
            {
                foreach (WindowItem winItem in WindowManager.Windows)
                {
                    if (winItem.AnchorItem != null)
                    {
                        winItem.OnAnchorAutoMoveEnabled();
                    }
                }
            }
        }

        public static void OnAnchorAutoMoveDisabled()
        {
            lock (Windows)
            {
                foreach (WindowItem winItem in WindowManager.Windows)
                {
                    if (winItem.AnchorItem != null)
                    {
                        winItem.OnAnchorAutoMoveDisabled();
                    }
                }
            }
        }
    }
}
