/*
 * Wraps one top-level window handle and holds the state of the effects this class applies to it:
 * topmost, opacity, click-through, dark and glass rendering through one shared Renderer, shrinking
 * through a ShrinkManagerItem, a highlight border and an anchor. The constructor resolves the
 * process name, loads any saved per-window settings and the shared per-process opacity default,
 * and reads the window's current topmost and opacity. It then refreshes cached geometry and
 * applies saved settings. Dark, glass and opacity exclude one another: each enable path switches
 * the other two off, and shrinking parks dark and glass until the shrink ends or fails.
 * UpdateWinInfoProperties, EnsureState, HandleFailuresEvents and the Process* methods re-check
 * state on each call, while OnWindowUnlisted undoes the effects.
 */
using NLog;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WindowTop.Helpers;
using WindowTop.UI;
using WindowTop.UI.Dialogs.Helpers;
using WindowTop.UI.Features.Anchor;
using WindowTop.UI.Features.HighlighterBox;
using WindowTop.UI.Features.ShrinkBox;
using static WindowTop.Helpers.Win32Native;
using static WindowTop.Settings;
using Forms = System.Windows.Forms;
using static Unclassified.TxLib.Tx;
using WindowTop.UI.Features.AutoMove;
using Notifications.Wpf;
using Notifications;

namespace WindowTop.Logic
{
    public class WindowItem
    {
        /// <summary>
        /// Used as the ProcessName of items created with a shrink parent, so settings and
        /// per-process defaults for shrink boxes are looked up under this key instead of an
        /// executable name.
        /// </summary>
        public const string SHRINK_BOX_WINTITLE = "WT_SHRINKBOX";

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Scratch buffer filled by GetWindowRect in UpdateWinInfoProperties; it is read only right
        /// after being refilled there.
        /// </summary>
        private RECT rect;
        /// <summary>
        /// These read the global feature settings on every access, so changes to Settings.Values
        /// are seen without reloading; per-window overrides come from WindowSettings instead.
        /// </summary>
        static FeaturesType.OpacityModeType OpacityMode => Values.Features.OpacityMode;
        static FeaturesType.DarkModeType DarkMode => Values.Features.DarkMode;
        static FeaturesType.GlassModeType GlassMode => Values.Features.GlassMode;
        static FeaturesType.AnchorFeatureType Anchor => Values.Features.Anchor;

        public IntPtr Hwnd { get; }
        public string ProcessName { get; private set; }
        /// <summary>
        /// Either the saved entry for this process or a fresh unsaved one; HaveSpecificSettings
        /// tells which. SaveWindowConfig writes into it and adds it to Settings.Values when it is
        /// new.
        /// </summary>
        public Settings.WindowSettingsType WindowSettings { get; private set; }

        #region Cached properties

        /// <summary>
        /// X, Y, XSize and YSize change only in UpdateWinInfoProperties, stay 0 while the window is
        /// minimized, and are frozen while the window is shrunk or its shrink state is changing.
        /// </summary>
        public int X { get; private set; }
        public int Y { get; private set; }
        public int XSize { get; private set; }
        public int YSize { get; private set; }
        public int ZOrder { get; set; }
        /// <summary>
        /// Starts false, so the first UpdateWinInfoProperties that finds the window on the current
        /// desktop fires OnCurrentVirtualDesktopPropertyChanged.
        /// </summary>
        public bool IsOnCurrentVirtualDesktop { get; private set; }
        public bool HaveSpecificSettings { get; private set; } = false;

        public bool IsShrinkMode { get; private set; } = false;
        /// <summary>
        /// Set at the start of ShrinkWindow and UnShrinkWindow and cleared when the change
        /// finishes; UpdateWinInfoProperties and ProcessShrinkFeature skip their work while it is
        /// set.
        /// </summary>
        public bool ShrinkStateChanging { get; private set; } = false;
        
        public bool IsDarkMode { get; private set; } = false;
        public bool DarkModeFilterImages { get; private set; } = false;
        public bool DarkModeAutoDisable { get; private set; } = false;

        public bool IsOpacityMode { get; private set; } = false;
        public bool IsClickThrough { get; private set; } = false;
        /// <summary>
        /// True only when SetTop turned topmost on for a window that was not topmost when this item
        /// was created; the highlighter and unlisting act only on topmost set this way.
        /// </summary>
        public bool IsTopByUser { get; private set; } = false;
        public bool IsSetTopMode { get; private set; } = false;
        public bool HighlightMode { get; private set; } = false;

        /// <summary>
        /// Non-null only for shrink-box items; such items skip the process lookup and ignore
        /// closing, minimizing and anchors.
        /// </summary>
        public WindowItem ShrinkParentWindow { get; }
        public ShrinkManagerItem ShrinkManagerItem { get; private set; } = null;

        public AnchorItem AnchorItem { get; private set; } = null;
        #endregion

        #region Properties used to control automatically disabling some features

        public bool IsGlassMode { get; private set; } = false;
        public bool GlassModeFilterImages { get; set; } = false;
        /// <summary>
        /// The initial value is replaced in the constructor by the passed opacity or by the
        /// window's current opacity.
        /// </summary>
        public byte OpacityLevel { get; private set; } = OpacityMode.OpacityLevel;
        public int GlassBlurLevel { get; private set; } = 1;
        public double GlassBrightnessLevel { get; private set; } = 0.75;
        /// <summary>
        /// Starts at 0 and changes only through ReloadSettings with saved per-window settings or
        /// through GlassSetBackground.
        /// </summary>
        public double GlassBackgroundLevel { get; private set; }
        public bool GlassIsDarkBackground { get; private set; } = true;

        public double GlassImagesLevel { get; private set; } = 1d;
        public double GlassTextsLevel { get; private set; } = 1d;


        byte originalOpacityLevel = 255;

        /// <summary>
        /// Extended style captured before click-through added WS_EX_TRANSPARENT. 0 means nothing is
        /// captured, so EnableClickThrough reads the style only when this is 0, and
        /// DisableClickThrough writes it back and clears it.
        /// </summary>
        uint clickThroughOldExStyle = 0;

        /// <summary>
        /// WindowStyle and WindowExStyle keep their last non-zero read, because
        /// UpdateWinInfoProperties ignores a 0 from the style getters.
        /// </summary>
        public uint WindowStyle { get; private set; }
        public uint WindowExStyle { get; private set; }

        /// <summary>
        /// Topmost state at creation; SetTop uses it so that a window that was already topmost is
        /// not counted as topmost by the user.
        /// </summary>
        bool originalSetTop = false;

        /// <summary>
        /// Set when ShrinkWindow switches dark or glass off; unshrinking or a failed shrink turns
        /// that effect back on and clears the flag.
        /// </summary>
        bool darkModeTempDisabled = false;
        bool glassModeTempDisabled = false;

        /// <summary>
        /// Read from the window only for ordinary items; shrink-box items keep the default true.
        /// </summary>
        public bool WindowShouldHaveTaskbar { get; set; } = true;

        /// <summary>
        /// One instance per process name, kept in WindowManager.WindowSettingsPerProcess and shared
        /// by each item built for that name, so a level stored through one window becomes the
        /// starting level of its siblings in ReloadSettings.
        /// </summary>
        public class DefaultSettingsOfWindowProcess
        {
            public byte OpacityLevel { get; set; } = OpacityMode.OpacityLevel;
        }

        /// <summary>
        /// Consecutive renderer crashes counted by HandleFailuresEvents; an enable with
        /// resetCrashCount true or either disable puts it back to 0.
        /// </summary>
        private int _rendererCrashCount = 0;

        /// <summary>
        /// Created by the first dark or glass enable and reused afterwards; the same object serves
        /// both effects.
        /// </summary>
        private Renderer renderer = null;

        HighlighterBox highlighterBox = null;

        /// <summary>
        /// Set whenever SetOpacityLevel runs, directly or through EnableOpacity. Only then does
        /// EnsureState reassert the level and unlisting restore full opacity; a partial opacity
        /// found at creation without this flag is left alone.
        /// </summary>
        bool isOpacityByUser = false;

        /// <summary>
        /// Counts UnHideOriginalWindow retries in ProcessShrinkFeature; retries stop after 2 until
        /// UnShrinkWindow or NotifyShrinkEnabled(false) resets it.
        /// </summary>
        int shrinkVisibilityRecoverAttempts = 0;

        /// <summary>
        /// Monitor nearest the window's center, and its info below; both are refreshed by
        /// UpdateWinInfoProperties and used to clamp maximized windows and to place anchors.
        /// </summary>
        IntPtr monitor = IntPtr.Zero;
        public IntPtr Monitor => monitor;

        MONITORINFOEX monitorInfoEx = new MONITORINFOEX();
        public MONITORINFOEX MonitorInfoEx => monitorInfoEx;

        /// <summary>
        /// Each read and write takes a lock on App.Instance; the increment in HandleFailuresEvents
        /// is still a separate read and write, not one atomic step.
        /// </summary>
        int RendererCrashCount {
            get {
                lock (App.Instance) return _rendererCrashCount;
            }
            set {
                lock (App.Instance) _rendererCrashCount = value;
            }
        }
        #endregion

        WindowItem.DefaultSettingsOfWindowProcess defaultSettingsOfProcess;
        /// <summary>
        /// windowOpacity -1 means read the window's current opacity; any other value is cast to
        /// byte, so it should be 0 to 255. With lostWindow true a partial opacity does not count as
        /// opacity mode: a read of 200 gives IsOpacityMode true normally, false for a lost window.
        /// </summary>
        public WindowItem(IntPtr hwnd, WindowItem shrinkParentWindow = null, int windowOpacity = -1, bool lostWindow = false)
        {
            Hwnd = hwnd;

            // Only ordinary windows look up their process and taskbar button; a shrink box takes
            // SHRINK_BOX_WINTITLE as its process name and keeps the default taskbar flag.
            if (shrinkParentWindow == null) {
                Process process = Win32Wrapper.GetProcessByHwnd(hwnd);
                ProcessName = process.ProcessName + ".exe";
                WindowShouldHaveTaskbar = Win32Wrapper.IsWindowHaveTaskbarButton(hwnd);
            } else {
                ProcessName = SHRINK_BOX_WINTITLE;
                ShrinkParentWindow = shrinkParentWindow;
            }

            // null here means no saved entry exists for this process name.
            WindowSettings = Settings.Values.GetWindowSettings(ProcessName);

            if (WindowSettings != null) {
                HaveSpecificSettings = true;
            } else {
                WindowSettings = new Settings.WindowSettingsType(ProcessName);
            }

            // The first item of a process creates and registers the defaults; later items of that
            // process reuse the same object.
            if (WindowManager.WindowSettingsPerProcess.ContainsKey(ProcessName)) {
                defaultSettingsOfProcess = WindowManager.WindowSettingsPerProcess[ProcessName];
            } else {
                defaultSettingsOfProcess = new DefaultSettingsOfWindowProcess();
                WindowManager.WindowSettingsPerProcess[ProcessName] = defaultSettingsOfProcess;
            }

            // Topmost and opacity are read before ReloadSettings runs, so originalSetTop reflects
            // the window before any saved setting turns topmost on.
            IsSetTopMode = Win32Wrapper.IsWindowTopMost(Hwnd);
            OpacityLevel = (windowOpacity == -1) ? Win32Wrapper.GetWindowOpacity(Hwnd) : (byte)windowOpacity;
            IsOpacityMode = ((!lostWindow) && (OpacityLevel < 255));
            originalSetTop = IsSetTopMode;
            originalOpacityLevel = OpacityLevel;
            // Geometry and monitor info are filled before settings are applied.
            UpdateWinInfoProperties();
            ReloadSettings();
        }

        /// <summary>
        /// At garbage collection, while the app is still running, calls OnWindowUnlisted to undo
        /// effects still active on the window; after exit it does nothing.
        /// </summary>
        ~WindowItem()
        {
            if (App.Exited) {
                return;
            }
            OnWindowUnlisted();
        }

        /// <summary>
        /// Restores the window when it leaves the list: closes the highlighter, stops shrinking,
        /// and undoes dark, glass, click-through and user-set opacity and topmost. Each effect is waited on for up
        /// to 5 seconds so they are undone one after another.
        /// </summary>
        public void OnWindowUnlisted()
        { 
            WpfHelpers.RunInUiThread(() => {
                if (highlighterBox != null) {
                    highlighterBox.Close();
                    highlighterBox = null;
                }
                // After the shrink stops, the process is dropped from the cached list of shrunk
                // processes once no shrink box of that process remains.
                if (IsShrinkMode) {
                    ShrinkManagerItem?.Stop(false, false);
                    if (!ShrinkManagerItem.IsProcessHaveShrinkBoxes(ProcessName)) {
                        Cache.Values.ShrinkFeature.RemoveProcessIfExists(ProcessName);
                    }
                }
                if (IsDarkMode) {
                    var resetEvent = new AutoResetEvent(false);
                    DisableDarkMode(() => resetEvent.Set(), false);
                    resetEvent.WaitOne(5000);
                }
                if (IsGlassMode) {
                    var resetEvent = new AutoResetEvent(false);
                    DisableGlassMode(() => resetEvent.Set(), false);
                    resetEvent.WaitOne(5000);
                }
                // A closed window has nothing to undo, and this would report an error for it.
                if (IsClickThrough && Win32Wrapper.WinExists(Hwnd)) {
                    DisableClickThrough();
                }
                // Only opacity set through SetOpacityLevel is undone; opacity the window had on
                // its own stays. Opacity comes after dark and glass because their disable paths
                // can change the window's opacity themselves.
                if (IsOpacityMode && isOpacityByUser) {
                    var resetEvent = new AutoResetEvent(false);
                    DisableOpacity(() => resetEvent.Set(), false);
                    resetEvent.WaitOne(5000);
                }
                // Topmost is cleared only when this class turned it on, so windows that were
                // already topmost stay topmost.
                if (IsSetTopMode && IsTopByUser) {
                    SetTop(false, false);
                }
                if (AnchorItem != null) {
                    DisableAnchorItem();
                }
            }, false, 1000);
        }


        /// <summary>
        /// Refreshes cached rectangle, styles, monitor and desktop membership, firing
        /// OnWindowPosChanged and OnCurrentVirtualDesktopPropertyChanged only on a change. It
        /// returns at once while shrunk or changing shrink state, so the cache keeps the values
        /// from before the shrink.
        /// </summary>
        public void UpdateWinInfoProperties()
        {
            if (IsShrinkMode || ShrinkStateChanging) {
                return;
            }

            GetWindowRect(Hwnd, ref rect);

            int
                x = 0,
                y = 0,
                xsize = 0,
                ysize = 0;

            // The style read here decides below whether the rectangle from GetWindowRect is used
            // at all.
            uint s = Win32Wrapper.GetWindowStyle(Hwnd);
            if (s != 0) {
                WindowStyle = s;
            }


            // A minimized window leaves all four values at 0, so its cache becomes 0,0,0,0 and its
            // monitor is the one nearest the point (0,0).
            if ((WindowStyle & WindowStyles.WS_ICONIC) == 0) { // Not minimized
                x = rect.Left;
                y = rect.Top;
                xsize = rect.Right - rect.Left;
                ysize = rect.Bottom - rect.Top;
            }

            uint ss = Win32Wrapper.GetWindowExStyle(Hwnd);
            if (ss != 0) {
                WindowExStyle = ss;
            }

            // Example: x 100, y 50 and size 800 by 600 give the center (500, 350); a window
            // spanning two monitors belongs to the one nearest its center.
            int
                xCenter = x + xsize / 2,
                yCenter = y + ysize / 2;
            monitor = MonitorFromPoint(
                new POINT(xCenter, yCenter),
                MonitorOptions.MONITOR_DEFAULTTONEAREST);

            GetMonitorInfo(monitor, monitorInfoEx);

            // Clamps a maximized window to the work area. Example: rectangle -8,-8 to 1928,1048 on
            // a work area 0,0 to 1920,1040 gives y 0 and x 0, then ysize 1056 becomes 1040 and
            // xsize 1936 becomes 1920. Each size test uses the already clamped start.
            if ((WindowStyle & WindowStyles.WS_MAXIMIZE) != 0) {   // Maximized
                if (y < monitorInfoEx.rcWork.Top) {
                    y = monitorInfoEx.rcWork.Top;
                }
                if (y + ysize > monitorInfoEx.rcWork.Bottom) {
                    ysize = monitorInfoEx.rcWork.Bottom - monitorInfoEx.rcWork.Top;
                }
                if (x < monitorInfoEx.rcWork.Left) {
                    x = monitorInfoEx.rcWork.Left;
                }
                if (x + xsize > monitorInfoEx.rcWork.Right) {
                    xsize = monitorInfoEx.rcWork.Right - monitorInfoEx.rcWork.Left;
                }
            }


            // OnWindowPosChanged fires only when a value differs from the cache, so repeated calls
            // on a still window do nothing here.
            if ((x != X)
                || (y != Y)
                || (xsize != XSize)
                || (ysize != YSize)) {
                X = x;
                Y = y;
                XSize = xsize;
                YSize = ysize;
                OnWindowPosChanged();
            }

            bool isOnCurrentVirtualDesktop =
                WindowManager.VirtualDesktopManager.IsWindowOnCurrentVirtualDesktop(Hwnd);
            if (isOnCurrentVirtualDesktop != IsOnCurrentVirtualDesktop) {
                IsOnCurrentVirtualDesktop = isOnCurrentVirtualDesktop;
                OnCurrentVirtualDesktopPropertyChanged();
            }
        }

        /// <summary>
        /// A desktop switch can make the border appear or go away, so it is re-evaluated whether or
        /// not highlighting is on.
        /// </summary>
        private void OnCurrentVirtualDesktopPropertyChanged()
        {
            ProcessHighlighter();
        }
        private void OnWindowPosChanged()
        {
            if (HighlightMode) {
                ProcessHighlighter();
            }
        }

        /// <summary>
        /// Applies settings in layers: the per-process opacity default unless opacity mode is on,
        /// then, with the full version only, the global dark, glass and highlight options, then the
        /// saved per-window values. Without the full version the option fields keep their current
        /// values.
        /// </summary>
        public void ReloadSettings()
        {
            if (!IsOpacityMode) {
                OpacityLevel = defaultSettingsOfProcess.OpacityLevel;
            }
            if (ActivationManager.IsFullVersion) {
                DarkModeFilterImages = DarkMode.FilterImages;
                DarkModeAutoDisable = DarkMode.AutoDisable;

                GlassModeFilterImages = GlassMode.FilterImages;

                HighlightMode = Settings.Values.Features.SetTop.HighLight;

                // Saved per-window values override the global ones and the saved enable flags
                // switch effects on. Nothing here switches an effect off, so a cleared flag leaves
                // a running effect running.
                if (HaveSpecificSettings) {
                    DarkModeAutoDisable = WindowSettings.FeaturesSettings.DarkMode.AutoDisable;
                    DarkModeFilterImages = WindowSettings.FeaturesSettings.DarkMode.FilterImages;

                    GlassBackgroundLevel = WindowSettings.FeaturesSettings.GlassMode.BackgroundLevel;
                    GlassBlurLevel = WindowSettings.FeaturesSettings.GlassMode.BlurLevel;
                    GlassBrightnessLevel = WindowSettings.FeaturesSettings.GlassMode.BrightnessLevel;
                    GlassIsDarkBackground = WindowSettings.FeaturesSettings.GlassMode.DarkBackground;
                    GlassImagesLevel = WindowSettings.FeaturesSettings.GlassMode.ImagesLevel;
                    GlassTextsLevel = WindowSettings.FeaturesSettings.GlassMode.TextsLevel;
                    GlassModeFilterImages = WindowSettings.FeaturesSettings.GlassMode.FilterImages;

                    OpacityLevel = WindowSettings.FeaturesSettings.Opacity.OpacityLevel;

                    // Enables are issued in this order; since dark, glass and opacity each switch
                    // the other two off, a saved entry with several of them on ends with whichever
                    // takes effect last.
                    WpfHelpers.EnsureRunNotInUiThread(() => {
                        if (WindowSettings.FeaturesSettings.SetTop.Enable) {
                            SetTop(true);
                        }
                        if (WindowSettings.FeaturesSettings.DarkMode.Enable) {
                            EnableDarkMode();
                        }
                        if (WindowSettings.FeaturesSettings.GlassMode.Enable) {
                            EnableGlassMode();
                        }
                        if (WindowSettings.FeaturesSettings.Opacity.Enable) {
                            EnableOpacity();
                        }
                    }, true);
                }
            }
        }

        /// <summary>
        /// Called within the thread of the WindowAliveCheck
        /// </summary>
        public void EnsureState()
        {
            // The live opacity is read first so the window is written only when it has drifted,
            // and only for user-set opacity outside shrinking.
            if (IsOpacityMode && isOpacityByUser && !IsShrinkMode) {
                if (Win32Wrapper.GetWindowOpacity(Hwnd) != OpacityLevel) {
                    // If we need to constantly ensure this then there is a bug somewhere else
                    Win32Wrapper.SetWindowOpacity(Hwnd, OpacityLevel);
                }
            }
        }

        /// <summary>
        /// Creates the ShrinkManagerItem on first use and keeps it for later shrinks. Dark and
        /// glass are switched off before starting and flagged so they return when shrinking ends or
        /// fails.
        /// </summary>
        public void ShrinkWindow(Action onSuccess = null, Action<string> onFailure = null)
        {
            if (ShrinkManagerItem == null) {
                ShrinkManagerItem = new ShrinkManagerItem(this, false);
            }

            // The highlighter border intersects the window above it
            if (highlighterBox != null) {
                highlighterBox.Close();
                highlighterBox = null;
            }

            if (IsDarkMode) {
                DisableDarkMode(showNotification : true);
                darkModeTempDisabled = true;
            }
            if (IsGlassMode) {
                DisableGlassMode(showNotification : true);
                glassModeTempDisabled = true;
            }

            // Set before Start so UpdateWinInfoProperties stops refreshing geometry while the
            // window changes; each callback clears it as its last step.
            ShrinkStateChanging = true;
            ShrinkManagerItem.Start(() => {
                IsShrinkMode = true;
                Cache.Values.ShrinkFeature.AddProcessIfNotExists(ProcessName);
                onSuccess?.Invoke();

                ShrinkStateChanging = false;
            }, (errorMessage) => {
                if (darkModeTempDisabled) {
                    EnableDarkMode();
                    darkModeTempDisabled = false;
                }
                if (glassModeTempDisabled) {
                    EnableGlassMode();
                    glassModeTempDisabled = false;
                }
                App.Instance.ToastManager.ShowError(T("Failed to shrink window due to error") + ": " + errorMessage);
                onFailure?.Invoke(errorMessage);

                ShrinkStateChanging = false;
            }, true);
        }

        /// <summary>
        /// Needs a ShrinkManagerItem, which exists after ShrinkWindow or a recovery in
        /// OnWindowAdded. Stops the shrink, restores parked dark and glass, redraws the border,
        /// resets the retry counter and drops the cached process entry once no shrink box of the
        /// process remains.
        /// </summary>
        public void UnShrinkWindow(Action onDisabled = null)
        {
            ShrinkStateChanging = true;
            ShrinkManagerItem.Stop(false, false);
            IsShrinkMode = false;
            if (darkModeTempDisabled) {
                EnableDarkMode();
                darkModeTempDisabled = false;
            }
            if (glassModeTempDisabled) {
                EnableGlassMode();
                glassModeTempDisabled = false;
            }

            if (HighlightMode) {
                ProcessHighlighter();
            }

            shrinkVisibilityRecoverAttempts = 0;

            ShrinkStateChanging = false;
            if (!ShrinkManagerItem.IsProcessHaveShrinkBoxes(ProcessName)) {
                Cache.Values.ShrinkFeature.RemoveProcessIfExists(ProcessName);
            }
            onDisabled?.Invoke();
        }

        /// <summary>
        /// Sets IsShrinkMode from outside. With updatePropertyOnly only the flag changes; otherwise
        /// turning shrink off also restores parked dark and glass and resets the retry counter.
        /// </summary>
        public void NotifyShrinkEnabled(bool enabled, bool updatePropertyOnly = false)
        {
            IsShrinkMode = enabled;
            if (updatePropertyOnly) {
                return;
            }
            if (!IsShrinkMode) {
                if (darkModeTempDisabled) {
                    EnableDarkMode();
                    darkModeTempDisabled = false;
                }
                if (glassModeTempDisabled) {
                    EnableGlassMode();
                    glassModeTempDisabled = false;
                }
                shrinkVisibilityRecoverAttempts = 0;
            }
        }


        /// <summary>
        /// Runs through EnsureRunNotInUiThread under the lock on WindowManager.Windows shared with
        /// the other renderer paths. resetCrashCount false keeps the crash count as it is.
        /// </summary>
        public void EnableDarkMode(Action onSuccess = null, Action onFailure = null, bool resetCrashCount = true)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                lock (WindowManager.Windows) {
                    if (resetCrashCount) {
                        RendererCrashCount = 0;
                    }

                    // If dark mode is already on, neither callback runs.
                    if (IsDarkMode) {
                        return;
                    }

                    // Opacity and glass are switched off before the renderer starts, as they
                    // exclude dark mode.
                    if (IsOpacityMode) {
                        DisableOpacity(showNotification: true);
                    }
                    if (renderer == null) {
                        renderer = new Renderer(Hwnd);
                    }

                    if (IsGlassMode) {
                        DisableGlassMode(showNotification: true);
                    }

                    // The window is set fully opaque before the renderer starts; if the start
                    // fails it stays opaque.
                    Win32Wrapper.SetWindowOpacity(Hwnd, 255);
                    // IsDarkMode becomes true only when StartDarkMode reports success.
                    if (renderer.StartDarkMode(Settings.Values.Features.DarkMode.EnableGpuAcceleration, DarkModeFilterImages, DarkModeAutoDisable)) {
                        IsDarkMode = true;
                        onSuccess?.Invoke();
                    } else {
                        App.Instance.ToastManager.ShowError(T("Failed to start the renderer process"));
                        onFailure?.Invoke();
                    }
                }
            }, true);
        }

        /// <summary>
        /// Does nothing when no renderer exists. It stops the renderer without checking IsDarkMode
        /// and leaves IsGlassMode unchanged.
        /// </summary>
        public void DisableDarkMode(Action onDisabled = null, bool showNotification = true)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                lock (WindowManager.Windows) {
                    if (renderer == null) {
                        return;
                    }

                    renderer.StopProcess();

                    RendererCrashCount = 0;

                    IsDarkMode = false;
                    onDisabled?.Invoke();
                }
            }, true);
        }

        /// <summary>
        /// Restarts dark mode with the new image filter, and starts it if it was off. Example:
        /// enable true while dark is on stops the renderer, sets the flag and starts again; if the
        /// start fails the flag goes back to false.
        /// </summary>
        public void DarkModeSetFilterImages(bool enable)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (IsDarkMode) {
                    DisableDarkMode();
                }
                DarkModeFilterImages = enable;
                EnableDarkMode(null, () => DarkModeFilterImages = !enable);
            }, true);
        }

        /// <summary>
        /// Returns false and leaves both flags unchanged when the window refuses the change.
        /// </summary>
        public bool SetTop(bool enable, bool showNotification = true)
        {
            if (!Win32Wrapper.SetWindowOnTop(Hwnd, enable)) {
                if (showNotification) {
                    App.Instance.ToastManager.ShowError(T("Failed to set window on top_ Please try to run WindowTop as admin and try again"));
                }
                return false;
            }
            IsSetTopMode = enable;
            // A window that was topmost before it was listed keeps counting as topmost on its own.
            IsTopByUser = enable && !originalSetTop;
            // With highlighting on, turning topmost on draws or moves the border and turning it
            // off removes it.
            if (HighlightMode) {
                if (enable) {
                    if (HighlightMode) {
                        ProcessHighlighter();
                    }
                } else {
                    highlighterBox?.Close();
                    highlighterBox = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Places the border window directly above the target window in z-order; highlighterBox
        /// must not be null.
        /// </summary>
        private void UpdateHigherZPos()
        {
            Win32Wrapper.ZOrderWindowAboveWindow(highlighterBox.Hwnd, Hwnd);
        }

        /// <summary>
        /// The flag is set even when nothing can be drawn yet; the border appears once the window
        /// is user-topmost.
        /// </summary>
        public void EnableHighlighter()
        {
            HighlightMode = true;
            if (IsSetTopMode && IsTopByUser) {
                ProcessHighlighter();
            }
        }

        public void DisableHighlighter()
        {
            if (highlighterBox != null) {
                highlighterBox.Close();
                highlighterBox = null;
            }
            HighlightMode = false;
        }

        /// <summary>
        /// Shows, moves or removes the border window. It is drawn only for a visible,
        /// non-minimized, ordinary, unshrunk, user-topmost window on the current desktop; in any
        /// other case an existing border is closed.
        /// </summary>
        void ProcessHighlighter()
        {
            WpfHelpers.RunInUiThread(() => {
                if (IsOnCurrentVirtualDesktop
                    && IsSetTopMode
                    && IsTopByUser
                    && IsShrinkMode == false
                    && ShrinkParentWindow == null
                    && (WindowStyle & WindowStyles.WS_ICONIC) == 0 // Not minimized
                    && IsWindowVisible(Hwnd)
                    ) {
                    if (highlighterBox == null) {
                        highlighterBox = new HighlighterBox();
                        highlighterBox.Show();
                    }
                    // Measured again through WpfHelpers.GetWindowRectWithoutShadow instead of
                    // taken from the cached X and Y.
                    RECT windowRect = new RECT();
                    WpfHelpers.GetWindowRectWithoutShadow(Hwnd, ref windowRect);


                    // Same clamp to the work area as in UpdateWinInfoProperties, using the monitor
                    // info cached there.
                    if ((WindowStyle & WindowStyles.WS_MAXIMIZE) != 0) {   // Maximized
                        if (windowRect.Left < monitorInfoEx.rcWork.Left) {
                            windowRect.Left = monitorInfoEx.rcWork.Left;
                        }
                        if (windowRect.Right > monitorInfoEx.rcWork.Right) {
                            windowRect.Right = monitorInfoEx.rcWork.Right;
                        }
                        if (windowRect.Top < monitorInfoEx.rcWork.Top) {
                            windowRect.Top = monitorInfoEx.rcWork.Top;
                        }
                        if (windowRect.Bottom > monitorInfoEx.rcWork.Bottom) {
                            windowRect.Bottom = monitorInfoEx.rcWork.Bottom;
                        }
                    }

                    highlighterBox.Left = WpfHelpers.DpiXConvertToVirtual(windowRect.Left);
                    highlighterBox.Top = WpfHelpers.DpiYConvertToVirtual(windowRect.Top);
                    // Width and height add 1 to the right-minus-left span before the DPI
                    // conversion. Example: left 100 and right 899 give 800 device pixels.
                    highlighterBox.Width = WpfHelpers.DpiXConvertToVirtual(windowRect.Right - windowRect.Left + 1);
                    highlighterBox.Height = WpfHelpers.DpiYConvertToVirtual(windowRect.Bottom - windowRect.Top + 1);

                    UpdateHigherZPos();
                } else {
                    if (highlighterBox != null) {
                        highlighterBox?.Close();
                        highlighterBox = null;
                    }
                }
            }, false, 1000);
        }

        /// <summary>
        /// Allows to change window opacity
        /// </summary>
        public void EnableOpacity(Action onSuccess = null, Action onFailure = null)
        {
            // A level of 255 would leave the window opaque, so it is swapped for the global
            // default. Example: OpacityLevel 255 with a global level of 200 applies 200; a stored
            // 150 is applied as is.
            WpfHelpers.EnsureRunNotInUiThread(() => {
                byte level = OpacityLevel;
                if (level == 255) {
                    level = OpacityMode.OpacityLevel;
                }
                SetOpacityLevel(level, onSuccess,
                    () => {
                        App.Instance.ToastManager.ShowError(T("Failed to enable opacity for the window_ Please try to run WindowTop as admin and try again"));
                        onFailure?.Invoke();
                    });
            }, true);
        }

        /// <summary>
        /// On failure IsOpacityMode stays true and onDisabled does not run. OpacityLevel is kept,
        /// so a later EnableOpacity reuses the last level.
        /// </summary>
        public void DisableOpacity(Action onDisabled = null, bool showNotification = true)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (!Win32Wrapper.SetWindowOpacity(Hwnd, 255)) {
                    if (showNotification) {
                        App.Instance.ToastManager.ShowError(T("Failed to disable opacity for the window"));
                    }
                    return;
                }
                IsOpacityMode = false;
                onDisabled?.Invoke();
            }, true);
        }

        /// <summary>
        /// isOpacityByUser is set before the attempt, so even a failed call marks opacity as
        /// user-controlled. Glass and dark are switched off first since they exclude opacity.
        /// </summary>
        public void SetOpacityLevel(byte level, Action onSuccess = null, Action onFailure = null)
        {
            isOpacityByUser = true;

            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (IsGlassMode) {
                    DisableGlassMode(showNotification: true);
                }
                if (IsDarkMode) {
                    DisableDarkMode(showNotification: true);
                }

                if (!Win32Wrapper.SetWindowOpacity(Hwnd, level)) {
                    onFailure?.Invoke();
                    return;
                }
                // OpacityLevel changes only after the window accepts the level. 255 ends opacity
                // mode; a level below 255 is also stored as the process default, so other windows
                // of that process start at it.
                OpacityLevel = level;
                IsOpacityMode = level < 255;
                if (IsOpacityMode) {
                    defaultSettingsOfProcess.OpacityLevel = OpacityLevel;
                }
                onSuccess?.Invoke();
            }, true);
        }

        /// <summary>
        /// Returns false after an error toast when the style cannot be read or written; a style
        /// captured before a failed write is kept and reused by the next attempt.
        /// </summary>
        private bool EnableClickThrough()
        {
            log.Info("Enabling click through mode");
            if (clickThroughOldExStyle == 0) {
                clickThroughOldExStyle = Win32Wrapper.GetWindowExStyle(Hwnd);
                if (clickThroughOldExStyle == 0) {
                    clickThroughOldExStyle = 0;
                    App.Instance.ToastManager.ShowError(T("Failed to enable click-through") + " Error: Win32Wrapper.GetWindowExStyle(Hwnd) failed");
                    return false;
                }
            }
            // WS_EX_TRANSPARENT makes mouse input pass through the window to whatever lies beneath
            // it.
            if (Win32Wrapper.SetWindowExStyle(Hwnd, clickThroughOldExStyle
                | WindowStyles.WS_EX_TRANSPARENT) == 0) {
                App.Instance.ToastManager.ShowError(T("Failed to enable click-through") + " Error: Win32Wrapper.SetWindowExStyle(...) failed");
                return false;
            }
            IsClickThrough = true;
            return true;
        }

        /// <summary>
        /// Writes back the style captured by EnableClickThrough and clears it, so the next enable
        /// captures a fresh one.
        /// </summary>
        private bool DisableClickThrough()
        {
            log.Info("Disabling click through mode");
            if (Win32Wrapper.SetWindowExStyle(Hwnd, clickThroughOldExStyle) == 0) {
                App.Instance.ToastManager.ShowError(T("Failed to enable click-through") + " Error: Win32Wrapper.SetWindowExStyle(...) failed");
                return false;
            }
            clickThroughOldExStyle = 0;
            IsClickThrough = false;
            return true;
        }


        /// <summary>
        /// Enabling turns on opacity, then topmost, then click-through, and turns opacity and
        /// topmost back off if click-through fails. Disabling only removes click-through and leaves
        /// opacity and topmost as they are.
        /// </summary>
        public void OpacitySetClickThrough(bool enable, Action onSuccess = null, Action onFailure = null)
        {
            log.Info("Setting click through for opacity effect");
            if (enable) {
                WpfHelpers.EnsureRunNotInUiThread(() => {
                    // IsOpacityMode is read right after this call to tell whether opacity took
                    // effect.
                    EnableOpacity();
                    if (!IsOpacityMode) {
                        onFailure?.Invoke();
                        return;
                    }
                    if (!SetTop(true)) {
                        onFailure?.Invoke();
                        return;
                    }
                    if (!EnableClickThrough()) {
                        DisableOpacity();
                        SetTop(false);
                        onFailure?.Invoke();
                        return;
                    }
                    onSuccess?.Invoke();
                }, true);
            } else {
                if (!DisableClickThrough()) {
                    onFailure?.Invoke();
                    return;
                }
                onSuccess?.Invoke();
            }
        }

        /// <param name="force">True to enable the glass mode even if it is already being used, to restart the renderer process.</param>
        public void EnableGlassMode(Action onSuccess = null, Action onFailure = null, bool force = false, bool resetCrashCount = true)
        {
            // Unlike dark mode, a glass mode already on calls onSuccess and returns unless force
            // is set. Dark and opacity are switched off before the renderer starts.
            WpfHelpers.EnsureRunNotInUiThread(() => {
                lock (WindowManager.Windows) {
                    if (resetCrashCount) {
                        RendererCrashCount = 0;
                    }

                    if ((!force) && IsGlassMode) {
                        onSuccess?.Invoke();
                        return;
                    }
                    
                    if (IsDarkMode) {
                        DisableDarkMode(showNotification: true);
                    }
                    if (IsOpacityMode) {
                        DisableOpacity(showNotification: true);
                    }
                    if (renderer == null) {
                        renderer = new Renderer(Hwnd);
                    }
                    // The renderer receives every current glass level at once, so values stored by
                    // the GlassSet* methods while glass was off take effect here.
                    if (renderer.StartGlassMode(Settings.Values.Features.GlassMode.EnableGpuAcceleration, GlassModeFilterImages,
                            GlassBackgroundLevel, GlassBrightnessLevel, GlassImagesLevel, GlassTextsLevel, GlassBlurLevel, GlassIsDarkBackground)) {
                        IsGlassMode = true;
                        onSuccess?.Invoke();
                    } else {
                        App.Instance.ToastManager.ShowError(T("Failed to enable glass mode") + " Error: Failed to start the renderer process");
                        // A failed start can leave the window at the opacity the renderer set, so
                        // the known level is written back: opaque unless opacity mode is on.
                        byte level = IsOpacityMode ? OpacityLevel : (byte)255;
                        if (Win32Wrapper.GetWindowOpacity(Hwnd) != level) {
                            log.Warn("Opacity level was changed by the renderer process. Restoring now");
                            Win32Wrapper.SetWindowOpacity(Hwnd, level);
                        }
                        onFailure?.Invoke();
                    }
                }
            }, true);
        }

        /// <summary>
        /// Does nothing unless glass mode is on and a renderer exists. After the renderer stops, a
        /// window whose opacity differs from OpacityLevel goes through DisableOpacity, which sets
        /// it opaque and ends opacity mode: OpacityLevel 255 with the window at 200 ends at 255.
        /// </summary>
        public void DisableGlassMode(Action onDisabled = null, bool showNotification = true)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                lock (WindowManager.Windows) {
                    if (!IsGlassMode) {
                        return;
                    }
                    if (renderer == null) {
                        return;
                    }

                    renderer.StopProcess();

                    RendererCrashCount = 0;

                    if (Win32Wrapper.GetWindowOpacity(Hwnd) != OpacityLevel) {
                        DisableOpacity(showNotification: true);
                    }
                    IsGlassMode = false;
                    onDisabled?.Invoke();
                }
            }, true);
        }

        /// <summary>
        /// Restarts glass with the new image filter, flipping the flag back if the start fails; a
        /// renderer that already died is not stopped first.
        /// </summary>
        public void GlassModeSetFilterImages(bool enable)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (IsGlassEffectRunning()) {
                    DisableGlassMode(null, showNotification: true);
                }
                GlassModeFilterImages = enable;
                EnableGlassMode(null, () => GlassModeFilterImages = !enable);
            }, true);
        }

        /// <summary>
        /// True only while the renderer process is alive, so after a crash the GlassSet* methods
        /// start glass anew instead of sending to the dead process.
        /// </summary>
        private bool IsGlassEffectRunning() => IsGlassMode && renderer != null && renderer.IsStillRunning();

        /// <summary>
        /// Refreshes the toolbar's glass button only when the toolbar is shown for this window,
        /// then shows the error.
        /// </summary>
        private void OnGlassRequestFailure(string errorMessage)
        {
            WpfHelpers.RunInUiThread(() => {
                if (WindowManager.ToolBarMenu.IsShown && WindowManager.ToolBarMenu.WindowItem == this) {
                    WindowManager.ToolBarMenu.UpdateGlassButtonUI();
                }
                App.Instance.ToastManager.ShowError(T("Operation failed_ Error") + " " + errorMessage);
            }, false, 1000);
        }

        /// <summary>
        /// Shared pattern of the GlassSet* methods: with no running effect the value is stored and
        /// glass is started with it; with a running effect the value goes to the renderer and is
        /// stored only if accepted, so a rejected value keeps the old one.
        /// </summary>
        public void GlassSetBlur(int level)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (!IsGlassEffectRunning()) {
                    GlassBlurLevel = level;
                    EnableGlassMode();
                } else {
                    if (renderer.SetBlurLevel(level)) {
                        GlassBlurLevel = level;
                    } else {
                        OnGlassRequestFailure(T("Failed to set blur level"));
                    }
                }
            }, false);
        }

        public void GlassSetBrightness(double level)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (!IsGlassEffectRunning()) {
                    GlassBrightnessLevel = level;
                    EnableGlassMode();
                } else {
                    if (renderer.SetBrightnessLevel(level)) {
                        GlassBrightnessLevel = level;
                    } else {
                        OnGlassRequestFailure(T("Failed to set brightness level"));
                    }
                }
            }, false);
        }

        public void GlassSetBackground(double level)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (!IsGlassEffectRunning()) {
                    GlassBackgroundLevel = level;
                    EnableGlassMode();
                } else {
                    // The background level is sent through the renderer's SetOpacityLevel.
                    if (renderer.SetOpacityLevel(level)) {
                        GlassBackgroundLevel = level;
                    } else {
                        OnGlassRequestFailure(T("Failed to set opacity level"));
                    }
                }
            },false);
        }

        public void GlassSetDarkBackground(bool enable)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (!IsGlassEffectRunning()) {
                    GlassIsDarkBackground = enable;
                    EnableGlassMode();
                } else {
                    if (renderer.SetDarkBackground(enable)) {
                        GlassIsDarkBackground = enable;
                    } else {
                        OnGlassRequestFailure(T("Failed to enable dark background mode"));
                    }
                }
            }, false);
        }

        public void GlassSetImageLevel(double level)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (!IsGlassEffectRunning()) {
                    GlassImagesLevel = level;
                    EnableGlassMode();
                } else {
                    if (renderer.SetImagesLevel(level)) {
                        GlassImagesLevel = level;
                    } else {
                        OnGlassRequestFailure(T("Failed to configure opacity level for images"));
                    }
                }
            }, false);
        }

        public void GlassSetTextLevel(double level)
        {
            WpfHelpers.EnsureRunNotInUiThread(() => {
                if (!IsGlassEffectRunning()) {
                    GlassTextsLevel = level;
                    EnableGlassMode();
                } else {
                    if (renderer.SetExtraTextBrightness(level)) {
                        GlassTextsLevel = level;
                    } else {
                        OnGlassRequestFailure(T("Failed to configure opacity level for texts"));
                    }
                }
            }, false);
        }

        /// <summary>
        /// Shrink-box items ignore this. A shrunk window is closed through its ShrinkManagerItem;
        /// any other gets WM_CLOSE, which asks it to close and which it can decline.
        /// </summary>
        public void CloseWindow()
        {
            if (ShrinkParentWindow != null) {
                return;
            }
            if (IsShrinkMode) {
                ShrinkManagerItem?.CloseWindow();
            } else {
                SendMessage(Hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Shrink-box items ignore this. A shrunk window stops its shrink with both arguments true
        /// instead of being minimized directly.
        /// </summary>
        public void MinimizeWindow()
        {
            if (ShrinkParentWindow != null) {
                return;
            }
            if (IsShrinkMode) {
                ShrinkManagerItem?.Stop(true, true);
            } else {
                ShowWindow(Hwnd, SW_MINIMIZE);
            }
        }

        /// <summary>
        /// Reads the cached style, so it reflects the last UpdateWinInfoProperties rather than the
        /// live window.
        /// </summary>
        public bool IsMinimized()
        {
            return (WindowStyle & WindowStyles.WS_ICONIC) != 0;
        }

        /// <summary>
        /// For a shrink-box item, focus goes to the toolbar window instead.
        /// </summary>
        public void OnToolbarShownEvent()
        {
            if (ShrinkParentWindow != null) {
                SetForegroundWindow(WindowManager.ToolBarMenu.Hwnd);
            }
        }

        /// <summary>
        /// Without the full version only a dialog is shown. The current feature state is copied
        /// into WindowSettings with autosave off during the writes, then the entry is added or
        /// saved once.
        /// </summary>
        public void SaveWindowConfig()
        {
            if (!ActivationManager.IsFullVersion) {
                YesNoDialog.ShowNotActivatedYesNoDialog();
                return;
            }
            // Another window of this program may have saved the entry that this one must write to.
            WindowSettings = Settings.Values.GetWindowSettings(ProcessName) ?? WindowSettings;

            Settings.DisableAutoSave();

            WindowSettings.FeaturesSettings.SetTop.Enable = IsSetTopMode;

            WindowSettings.FeaturesSettings.DarkMode.Enable = IsDarkMode;
            WindowSettings.FeaturesSettings.DarkMode.AutoDisable = DarkModeAutoDisable;
            WindowSettings.FeaturesSettings.DarkMode.FilterImages = DarkModeFilterImages;

            WindowSettings.FeaturesSettings.GlassMode.Enable = IsGlassMode;
            WindowSettings.FeaturesSettings.GlassMode.BackgroundLevel = GlassBackgroundLevel;
            WindowSettings.FeaturesSettings.GlassMode.BlurLevel = GlassBlurLevel;
            WindowSettings.FeaturesSettings.GlassMode.BrightnessLevel = GlassBrightnessLevel;
            WindowSettings.FeaturesSettings.GlassMode.DarkBackground = GlassIsDarkBackground;
            WindowSettings.FeaturesSettings.GlassMode.ImagesLevel = GlassImagesLevel;
            WindowSettings.FeaturesSettings.GlassMode.TextsLevel = GlassTextsLevel;
            WindowSettings.FeaturesSettings.GlassMode.FilterImages = GlassModeFilterImages;

            // Shrink options are written only when a ShrinkManagerItem exists; otherwise the
            // stored shrink values are kept.
            if (ShrinkManagerItem != null) {
                WindowSettings.FeaturesSettings.ShrinkMode.KeepResizeRatio = ShrinkManagerItem.KeepResizeRatio;
                WindowSettings.FeaturesSettings.ShrinkMode.EnableLivePreview = ShrinkManagerItem.IsLivePreviewMode;
            }

            WindowSettings.FeaturesSettings.Opacity.Enable = IsOpacityMode;
            WindowSettings.FeaturesSettings.Opacity.OpacityLevel = OpacityLevel;

            Settings.EnableAutoSave();

            // A new entry goes through AddWindowSettings; an existing one is saved in place with
            // Settings.Save.
            if (Settings.Values.GetWindowSettings(ProcessName) == null) {
                Settings.Values.AddWindowSettings(WindowSettings);
            } else {
                Settings.Save();
            }

            // From here on ReloadSettings applies this saved entry.
            HaveSpecificSettings = true;

            App.Instance.ToastManager.Show(NotificationType.Information, T("Configuration saved"),
                    string.Format(T("Configuration saved for window X"), GetTitleWithProcessName()));
        }

        /// <summary>
        /// Does nothing when no saved entry is in use. ReloadSettings then reverts options to the
        /// global ones but turns no effect off, so effects running now keep running.
        /// </summary>
        public void DeleteWindowConfig()
        {
            if (!HaveSpecificSettings) {
                return;
            }
            Settings.Values.DeleteWindowSettings(ProcessName);
            HaveSpecificSettings = false;

            ReloadSettings();

            App.Instance.ToastManager.Show(NotificationType.Information, T("Configuration deleted"),
                    string.Format(T("Configuration deleted for window X"), GetTitleWithProcessName()));
        }


        /// <summary>
        /// Adds WindowSettings only when the process has no entry yet; an existing entry is left as
        /// it is.
        /// </summary>
        public void SaveSettings()
        {
            if (Settings.Values.GetWindowSettings(ProcessName) == null) {
                Settings.Values.AddWindowSettings(WindowSettings);
            }
        }

        /// <summary>
        /// Example: title Notes and process notes.exe give "Notes" (notes.exe).
        /// </summary>
        public string GetTitleWithProcessName()
        {
            return '"' + Win32Wrapper.GetWindowText(Hwnd) + '"' + " (" + ProcessName + ")";
        }

        public string GetTitle()
        {
            return Win32Wrapper.GetWindowText(Hwnd);
        }

        /// <summary>
        /// Restarts a crashed glass renderer with force and without resetting the count. Example:
        /// crashes 1 to 4 each trigger a restart; the fifth clears glass mode, restores the
        /// expected opacity, resets the count and shows an error. An EnableGlassMode with the
        /// default resetCrashCount, or a disable, starts the count over.
        /// </summary>
        public void HandleFailuresEvents()
        {
            if (IsGlassMode && renderer != null && !renderer.IsStillRunning()) {
                RendererCrashCount++;
                if (RendererCrashCount < 5) {
                    EnableGlassMode(force : true, resetCrashCount: false);
                } else {
                    log.Error("Renderer crashed {0} times. Disabling glass mode feature", 5);
                    // The expected level is OpacityLevel in opacity mode, otherwise fully opaque,
                    // the same rule as a failed glass start.
                    byte level = IsOpacityMode ? OpacityLevel : (byte)255;
                    if (Win32Wrapper.GetWindowOpacity(Hwnd) != level) {
                        log.Warn("The opacity level was not restored. Restoring");
                        Win32Wrapper.SetWindowOpacity(Hwnd, level);
                    }
                    IsGlassMode = false;
                    RendererCrashCount = 0;
                    App.Instance.ToastManager.ShowError(string.Format("Failed to restart dark mode effect more than {0} times.", 5));
                }
            }
        }

        /// <summary>
        /// Re-places a visible border directly above its window in z-order on each call.
        /// </summary>
        public void ProcessHighlighterFeature()
        {
            if (this.highlighterBox != null
                && this.highlighterBox.IsVisible) {
                UpdateHigherZPos();
            }
        }

        /// <summary>
        /// windowIndex is this item's position in WindowManager.Windows, used by
        /// IsWindowFullyCoveredByOtherWindows; anchorCount counts anchors shown so far and grows
        /// when this one is shown. Example: AnchorMaxCount 3 with anchorCount 3 gives 3 + 1 &gt; 3,
        /// so it is hidden; a maximum of 0 means no limit.
        /// </summary>
        public void ProcessAnchorVisibility(int windowIndex, ref int anchorCount)
        {
            if (ShrinkParentWindow != null) {
                return;
            }
            // Hidden when the window is on another desktop, over the limit, shrunk, minimized, or
            // not fully covered by the windows before it in the list.
            if ( (!IsOnCurrentVirtualDesktop) ||
                ((Anchor.AnchorMaxCount != 0) && (anchorCount + 1 > Anchor.AnchorMaxCount)) ||
                (IsShrinkMode || Win32Wrapper.IsWindowMinimized(Hwnd)) ||
                (!IsWindowFullyCoveredByOtherWindows(windowIndex)) ) {
                    
                // Both auto-move lists drop the anchor at once; the hide runs in the UI step,
                // which checks visibility again since it may have changed meanwhile.
                if (AnchorItem != null && AnchorItem.IsShown) {
                    AutoMovableWinsManager.DeleteWindowElement(AnchorItem);
                    AutoMovableWinsManager.DeleteStaticScreenElementHwnd(AnchorItem.NativeHwnd);
                    WpfHelpers.RunInUiThread(() => {
                        if (AnchorItem != null && AnchorItem.IsShown) {
                            AnchorItem.ScreenElement = null;
                            AnchorItem.Hide();
                        }
                    }, false, 1000);
                }
            } else {
                WpfHelpers.RunInUiThread(() => {
                    bool mustChangePosition = false;
                    bool firstCreated = false;
                    // A new anchor is shown at -9999, -9999 so it can be measured before being
                    // placed; its Closed handler clears AnchorItem so the next call builds a fresh
                    // one.
                    if (AnchorItem == null) {
                        AnchorItem = new AnchorItem(this){Left = -9999, Top = -9999};
                        AnchorItem.Closed += (sender, args) => AnchorItem = null;
                        mustChangePosition = true;
                        firstCreated = true;
                        AnchorItem.Show();
                    } else if (AnchorItem.Visibility != Visibility.Visible) {
                        mustChangePosition = true;
                        AnchorItem.Show();
                    }

                    AnchorItem.UpdateText();
                    // A position is computed only for a new or reshown anchor; a visible one keeps
                    // its place.
                    if (mustChangePosition) {

                        // Measuring and placing are queued at ApplicationIdle priority and then
                        // handed to WpfHelpers.RunInNonUiThread; AnchorItem is checked again there
                        // since it may have closed meanwhile.
                        Application.Current.Dispatcher.Invoke(() => {
                            WpfHelpers.RunInNonUiThread(() => {
                                if (AnchorItem == null) {
                                    return;
                                }
                                AnchorItem.UpdateCurrentRect();
                                int
                                    xsize = AnchorItem.CurrentRect.Right - AnchorItem.CurrentRect.Left,
                                    ysize = AnchorItem.CurrentRect.Bottom - AnchorItem.CurrentRect.Top;

                                int xFixed, yFixed;

                                // A new anchor goes to the preferred side of the work area or
                                // centered over the window, and is vertically centered on the
                                // window. Example: X 100, XSize 800 and a 200-wide anchor give x
                                // 100 + 400 - 100 = 400. A reshown anchor keeps its last place.
                                if (firstCreated) {
                                    switch (Anchor.PreferredLocation) {
                                        case PreferredLocation.Left:
                                            xFixed = MonitorInfoEx.rcWork.Left;
                                            break;
                                        case PreferredLocation.Right:
                                            xFixed = MonitorInfoEx.rcWork.Right - xsize;
                                            break;
                                        default:
                                            xFixed = X + XSize / 2 - xsize / 2;
                                            break;
                                    }
                                    yFixed = Y + YSize / 2 - ysize / 2;
                                } else {
                                    yFixed = AnchorItem.CurrentRect.Top;
                                    xFixed = AnchorItem.CurrentRect.Left;
                                }

                                // Moves the anchor below any other shown anchor it overlaps and
                                // rescans from the start until none overlaps; touching edges count
                                // as overlap. Example: an anchor with bottom 300 pushes yFixed to
                                // 301.
                                lock (WindowManager.Windows) {
                                    bool intersect;
                                    do {
                                        intersect = false;
                                        foreach (var window in WindowManager.Windows) {
                                            if (window != this && window.AnchorItem != null && window.AnchorItem.IsShown) {
                                                window.AnchorItem.UpdateCurrentRect();
                                                if (!(
                                                    (xFixed > window.AnchorItem.CurrentRect.Right) ||
                                                    (xFixed + xsize < window.AnchorItem.CurrentRect.Left) ||
                                                    (yFixed > window.AnchorItem.CurrentRect.Bottom) ||
                                                    (yFixed + ysize < window.AnchorItem.CurrentRect.Top))
                                                ) {
                                                    yFixed = window.AnchorItem.CurrentRect.Bottom + 1;
                                                    intersect = true;
                                                    break;
                                                }
                                            }
                                        }
                                    } while (intersect);
                                }

                                // An anchor pushed past the work area goes to its bottom edge,
                                // even if that overlaps another anchor.
                                if (yFixed > MonitorInfoEx.rcWork.Bottom) {
                                    yFixed = MonitorInfoEx.rcWork.Bottom - ysize;
                                }

                                AnchorItem.EnsurePosition(xFixed, yFixed);

                                // With auto-move on, the anchor is registered as movable and keeps
                                // the returned screen element; otherwise its handle is registered
                                // as a static screen element.
                                if (Anchor.EnableAutoMove) {
                                    AnchorItem.ScreenElement = AutoMovableWinsManager.AddAutoMoveableWindow(
                                        AnchorItem, AnchorItem.NativeHwnd, xFixed, yFixed,
                                        !Anchor.KeepLocation);
                                } else {
                                    AutoMovableWinsManager.AddScreenStaticElementHwnd(AnchorItem.NativeHwnd);
                                }
                            }, true);
                        }, DispatcherPriority.ApplicationIdle);
                    }
                }, false, 1000);
                // Counted as soon as the UI work is queued, before the anchor is measured or
                // placed.
                anchorCount++;
            }
        }

        public void ProcessShrinkFeature()
        {
            // Nothing is watched before a ShrinkManagerItem exists or while a shrink change is in
            // progress.
            if (ShrinkStateChanging || ShrinkManagerItem == null) {
                return;
            }
            // This fix the the bug that the hided original window of the shrunk window hides 
            // when you get out of the desktop and come back (re switch desktop / restore)

            // If it's not shrunk, then, it's the original window hided
            if (!IsShrinkMode) {
                if (!IsGlassMode && !IsDarkMode && Forms.Control.MouseButtons == 0) {
                    // The mouse hides the shrunk window once it goes on it on the first desktop
                    if (!ShrinkManagerItem.IsVisibilityRestored()) {
                        shrinkVisibilityRecoverAttempts++;
                        // Example: the counter reaching 1 and 2 retries; from 3 on nothing happens
                        // until unshrinking resets it.
                        if (shrinkVisibilityRecoverAttempts <= 2) {
                            ShrinkManagerItem.UnHideOriginalWindow();
                        }
                    }
                }
            } else if (ShrinkManagerItem.IsLivePreviewMode && ShrinkManagerItem.IsMouseInteract) {
                if (ShrinkManagerItem.IsVisibilityRestored()) {
                    ShrinkManagerItem.ReHideOriginalWindow();
                }

                ShrinkManagerItem.HandleOriginalWindowPosChangeEvents();
            }
        }

        public void Process()
        {
           
        }

        /// <summary>
        /// With the full version, the current dark options are compared with the global ones before
        /// ReloadSettings copies them, so a running dark mode restarts only on a real change.
        /// Example: FilterImages false here and true in settings restarts the renderer with
        /// filtering on.
        /// </summary>
        public void OnActivationStateChanged()
        {
            ShrinkManagerItem?.OnActivationStateChanged();

            bool fullFeaturesConfigChanged = DarkModeFilterImages != DarkMode.FilterImages ||
                DarkModeAutoDisable != DarkMode.AutoDisable;

            if (ActivationManager.IsFullVersion) {
                ReloadSettings();
                if (IsDarkMode && fullFeaturesConfigChanged) {
                    DisableDarkMode(() => EnableDarkMode(), showNotification : true);
                }
            } else {
                // Here the full-version options change whenever they were on.
                fullFeaturesConfigChanged = DarkModeFilterImages || DarkModeAutoDisable;
                DarkModeFilterImages = DarkModeAutoDisable = false;
                if (IsDarkMode && fullFeaturesConfigChanged) {
                    DisableDarkMode(() => EnableDarkMode(), showNotification: true);
                }
                // Without the full version glass, the anchor and the border are switched off; dark
                // mode stays on, restarted without the full options when they were set.
                if (IsGlassMode) {
                    DisableGlassMode(showNotification : true);
                }
                if (AnchorItem != null) {
                    DisableAnchorItem();
                }
                DisableHighlighter();
            }
        }

        /// <summary>
        /// Only an unshrunk window with an existing shrink manager unloads its defaults; a running
        /// shrink keeps its current settings.
        /// </summary>
        public void OnShrinkSettingsChanged()
        {
            if (ShrinkManagerItem == null || IsShrinkMode) {
                return;
            }
            ShrinkManagerItem.UnloadDefaultSettings();
        }

        /// <summary>
        /// For ordinary items, asks LoadLostShrinkBox for a manager and, when one comes back,
        /// starts it, shows any error and marks the window shrunk.
        /// </summary>
        public void OnWindowAdded()
        {
            if (ShrinkParentWindow == null) {
                WpfHelpers.EnsureRunInUiThread(() => {
                    ShrinkManagerItem = ShrinkManagerItem.LoadLostShrinkBox(this);
                    if (ShrinkManagerItem != null)
                    {
                        ShrinkManagerItem.Start(null, error => {
                            App.Instance.ToastManager.ShowError("Failed to recover window " + GetTitleWithProcessName() + ". Error: " + error);
                        }, true);
                        IsShrinkMode = true;
                    }
                    // An unshrunk, non-minimized window whose process has shrink boxes, or is in
                    // the cached list of shrunk processes, is centered on the desktop when
                    // IsWindowIsTooOffscreen says so; the cached entry is then removed.
                    if (!IsShrinkMode && (WindowStyle & WindowStyles.WS_ICONIC) == 0) // not minimized
                    {
                        if (ShrinkManagerItem.IsProcessHaveShrinkBoxes(ProcessName))
                        {
                            if (ShrinkManagerItem.IsWindowIsTooOffscreen(this))
                            {
								Win32Wrapper.CenterWindow(Hwnd, GetDesktopWindow());
							}
						} else if (Cache.Values.ShrinkFeature.Processes.Contains(ProcessName))
                        {
                            if (ShrinkManagerItem.IsWindowIsTooOffscreen(this))
                            {
								Win32Wrapper.CenterWindow(Hwnd, GetDesktopWindow());
							}
                            Cache.Values.ShrinkFeature.RemoveProcessIfExists(ProcessName);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Restores a minimized window or brings a normal one to the foreground, under the lock on
        /// WindowManager.Windows.
        /// </summary>
        public void PickWindow()
        {
            lock (WindowManager.Windows) {
                if (Win32Wrapper.IsWindowMinimized(Hwnd)) {
                    ShowWindow(Hwnd, SW_RESTORE);
                } else {
                    SetForegroundWindow(Hwnd);
                }

                // Setting and then clearing topmost raises the window above others in z-order;
                // topmost is kept only when IsSetTopMode is on, and WM_ACTIVATE then marks the
                // window active.
                Win32Wrapper.SetWindowOnTop(Hwnd, true);
                if (!IsSetTopMode) {
                    Win32Wrapper.SetWindowOnTop(Hwnd, false);
                }
                SendMessage(Hwnd, WM_ACTIVATE, new IntPtr(WA_ACTIVE), IntPtr.Zero);
            }
        }

        /// <summary>
        /// Subtracts from this window's area the overlap of each window before it in
        /// WindowManager.Windows that is on the current desktop and not minimized. Only corners of
        /// this window lying inside the other are tested, so an overlap with no such corner is
        /// skipped.
        /// </summary>
        public bool IsWindowFullyCoveredByOtherWindows(int thisWindowIndex)
        {
            int thisArea = XSize * YSize;

            for (int secondWindowIndex = thisWindowIndex - 1; secondWindowIndex >= 0; secondWindowIndex--) {
                var secondWindow = WindowManager.Windows[secondWindowIndex];

                // Bounds are inclusive at both ends.
                bool IsPointInSecondWindow(int x, int y)
                {
                    return x >= secondWindow.X
                        && x <= secondWindow.X + secondWindow.XSize
                        && y >= secondWindow.Y
                        && y <= secondWindow.Y + secondWindow.YSize;
                }

                if (!secondWindow.IsOnCurrentVirtualDesktop) {
                    continue;
                }
                if (secondWindow.IsMinimized()) {
                    continue;
                }

                // Example: this window at 0,0 sized 100 by 100 has area 10000; another at 0,50
                // sized 200 by 200 holds only the two lower corners, so 100 * (0 + 100 - 50) =
                // 5000 is subtracted, leaving 5000, not yet covered.
                bool
                    topLeftIn = IsPointInSecondWindow(this.X, this.Y),
                    topRightIn = IsPointInSecondWindow(this.X + this.XSize, this.Y),
                    downLeftIn = IsPointInSecondWindow(this.X, this.Y + this.YSize),
                    downRightIn = IsPointInSecondWindow(this.X + this.XSize, this.Y + this.YSize);

                int intersectionArea;
                // Four corners inside means the other window contains this one, and its area is at
                // least this one's, so the remaining area drops to 0 or below and the method
                // returns true.
                if (topLeftIn && topRightIn && downLeftIn && downRightIn) {
                    intersectionArea = secondWindow.XSize * secondWindow.YSize;
                } else if (topLeftIn && topRightIn) {
                    intersectionArea = this.XSize *
                        (secondWindow.Y + secondWindow.YSize - this.Y);
                } else if (downLeftIn && downRightIn) {
                    intersectionArea = this.XSize *
                        (this.Y + this.YSize - secondWindow.Y);
                } else if (topLeftIn && downLeftIn) {
                    intersectionArea = this.YSize *
                        (secondWindow.X + secondWindow.XSize - this.X);
                } else if (topRightIn && downRightIn) {
                    intersectionArea = this.YSize *
                        (this.X + this.XSize - secondWindow.X);
                } else if (topLeftIn) {
                    intersectionArea = 
                        (secondWindow.X + secondWindow.XSize - this.X) * 
                        (secondWindow.Y + secondWindow.YSize - this.Y);
                } else if (topRightIn) {
                    intersectionArea =
                        (this.X + this.XSize - secondWindow.X) * 
                        (secondWindow.Y + secondWindow.YSize - this.Y);
                } else if (downLeftIn) {
                    intersectionArea = 
                        (secondWindow.X + secondWindow.XSize - this.X) *
                        (this.Y + this.YSize - secondWindow.Y);
                } else if (downRightIn) {
                    intersectionArea =
                        (this.X + this.XSize - secondWindow.X) * 
                        (this.Y + this.YSize - secondWindow.Y);
                } else {
                    continue;
                }

                // Overlaps are subtracted window by window, and the result is true as soon as
                // their sum reaches this window's area.
                thisArea -= intersectionArea;
                if (thisArea <= 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs a non-null AnchorItem. Drops the anchor from auto-move, brings the window forward,
        /// reports the z-order change, then in the UI step drops it from both lists and hides it.
        /// </summary>
        public void OnWindowPickedFromAnchor()
        {
            AutoMovableWinsManager.DeleteWindowElement(AnchorItem);
            PickWindow();
            WindowManager.OnWindowsZOrderChanged();
            WpfHelpers.EnsureRunInUiThread(() => {
                AutoMovableWinsManager.DeleteWindowElement(AnchorItem);
                AutoMovableWinsManager.DeleteStaticScreenElementHwnd(AnchorItem.NativeHwnd);
                AnchorItem.ScreenElement = null;
                AnchorItem?.Hide();
            });
        }

        public bool IsShowingAnchor()
        {
            return AnchorItem != null && AnchorItem.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// WM_CLOSE closes the anchor window, and the Closed handler attached in
        /// ProcessAnchorVisibility then clears AnchorItem.
        /// </summary>
        public void DisableAnchorItem()
        {
            if (AnchorItem == null) {
                return;
            }
            AutoMovableWinsManager.DeleteWindowElement(AnchorItem);
            SendMessage(AnchorItem.NativeHwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Moves an existing anchor from the auto-move list to the static list, the reverse of
        /// OnAnchorAutoMoveEnabled.
        /// </summary>
        public void OnAnchorAutoMoveDisabled()
        {
            if (AnchorItem == null) {
                return;
            }
            
            AutoMovableWinsManager.DeleteWindowElement(AnchorItem);
            AutoMovableWinsManager.AddScreenStaticElementHwnd(AnchorItem.NativeHwnd);
        }

        public void OnAnchorAutoMoveEnabled()
        {
            if (AnchorItem == null) {
                return;
            }
            AutoMovableWinsManager.DeleteStaticScreenElementHwnd(AnchorItem.NativeHwnd);
            // The start point centers the anchor on the window: X 100, XSize 800 and a width of
            // 200 give 100 + 400 - 100 = 400, truncated by the cast.
            int
                xStart = (int)(X + XSize / 2 - AnchorItem.ActualWidth / 2),
                yStart = (int)(Y + YSize / 2 - AnchorItem.ActualHeight / 2);
            WpfHelpers.EnsureRunInUiThread(() => {
                if (AnchorItem == null) {
                    return;
                }
                // Registers the anchor only if auto-move is still on when the UI step runs;
                // AnchorItem is rechecked since it may have closed.
                if (Anchor.EnableAutoMove) {
                    AnchorItem.ScreenElement = AutoMovableWinsManager.AddAutoMoveableWindow(
                        AnchorItem, AnchorItem.NativeHwnd, xStart, yStart,
                        !Anchor.KeepLocation);
                }
            });
        }
    }
}
