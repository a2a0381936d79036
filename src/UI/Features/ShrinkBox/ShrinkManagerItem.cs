using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using WindowTop.Helpers;
using WindowTop.Logic;
using static WindowTop.Settings;
using WindowTop.UI.Dialogs.Helpers;

namespace WindowTop.UI.Features.ShrinkBox
{
    public class ShrinkManagerItem
    {
        #region Static and readonly fields
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        // shrunk windows
        static readonly List<ShrinkBoxItem> shrinkBoxItems = new List<ShrinkBoxItem>();

        // mouse interactions moving static Cursor
        static Win32Wrapper.TaskBarLocation taskBarLocation = Win32Wrapper.TaskBarLocation.Bottom;
        static int nearOffscreenX, nearOffscreenY;
        #endregion

        #region Properties
        public WindowItem WindowItem { get; }

        public ShrinkBoxItem ShrinkBoxItem { get; private set; }

        public static bool HaveShrinkBoxItems => shrinkBoxItems.Count > 0;

        public bool KeepResizeRatio { get; private set; }

        public bool IsLivePreviewMode { get; private set; }

        public int OriginalWindowXPos { get; private set; } // these are not static as it can change like based on the monitor (for live preview) they were last saved for shrink window
        public int OriginalWindowYPos { get; private set; }
        public int OriginalWindowXSize { get; private set; }
        public int OriginalWindowYSize { get; private set; }

        public bool IsMouseInteract { get; private set; }

        public bool IsOriginalWinFullyTransparent { get; private set; }

        public bool IsAutoMoveEnabled { get; private set; }
        #endregion

        #region Fields
        int shrinkXSize, shrinkYSize, shrinkXPos, shrinkYPos, shrinkMinimumXYSize; // retained wpf values for next time opening shrink window (window transformed for live preview)

        Win32Native.RECT originalNonResizeWinRect, // non-resize rect of original window (in live preview, non-transformed rect, in non-live preview, the exact rect)
            originalWinHiddenRectForLivePreview;

        Win32Native.MONITORINFOEX originalWindowMonitor, // monitor info where original window was (not where it is now, used for unhiding window)
            shrinkLastMonitorInfoEx = new Win32Native.MONITORINFOEX(); // last monitor where shrink box was (not where it is now, used for unhiding window)

        // taken from last shrink
        bool wasMaximized; // used to determine how to hide the window, updated from window item, used for restore precious shrink state
        bool positionCalculated; // in one session, we only calculate the position once, to keep consistency across shrinking/unshrinking the settings={...}
        bool recoveryMode; // entering the shrink mode from recovery instead of "starting" the shrink
        bool defaultSettingsLoaded;
        #endregion

        #region Constructors
        /// <summary>
        /// Default settings load before the recovery values, so in recovery the saved live preview
        /// flag overrides the default.
        /// </summary>
        public ShrinkManagerItem(WindowItem windowItem, bool recoveryMode = false)
        {
            WindowItem = windowItem;
            LoadDefaultSettings();
            defaultSettingsLoaded = true;
            this.recoveryMode = recoveryMode;
            if (recoveryMode) LoadFromWindowProperties();
        }

        /// <summary>
        /// Returns null unless the window carries the shrink-enabled property, which survives a
        /// restart of the utility because it lives on the window.
        /// </summary>
        public static ShrinkManagerItem LoadLostShrinkBox(WindowItem windowItem)
        {
            if (Win32Native.GetProp(windowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_ENABLED") == IntPtr.Zero)
                return null;
            return new ShrinkManagerItem(windowItem, true);
        }
        #endregion

        #region Saving/loading data
        /// <summary>
        /// Positions are stored as int inside IntPtr, so negative coordinates on monitors left of
        /// or above the primary come back intact through ToInt32. Flags are written only when true;
        /// their absence reads back as false.
        /// </summary>
        public void SaveWindowProperties()
        {
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_ENABLED", new IntPtr(1));
            // save every state required
            if (WindowItem.WindowShouldHaveTaskbar)
                Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_TASKBAR_BUTTON", new IntPtr(1));
            // Removed when off, since live preview can be switched off while the box is open.
            if (IsLivePreviewMode)
                Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_IS_LIVE_PREVIEW", new IntPtr(1));
            else
                Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_IS_LIVE_PREVIEW");
            if (wasMaximized)
                Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_MAXIMIZED", new IntPtr(1));
            // shrink
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_X_POS", new IntPtr((int)ShrinkBoxItem.Left));
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_Y_POS", new IntPtr((int)ShrinkBoxItem.Top));
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_X_SIZE", new IntPtr((int)ShrinkBoxItem.Width));
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_Y_SIZE", new IntPtr((int)ShrinkBoxItem.Height));
            // shrink window
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_X_POS", new IntPtr(OriginalWindowXPos));
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_Y_POS", new IntPtr(OriginalWindowYPos));
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_X_SIZE", new IntPtr(OriginalWindowXSize));
            Win32Native.SetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_Y_SIZE", new IntPtr(OriginalWindowYSize));
        }

        /// <summary>
        /// A missing window size property reads as 0 and falls back to 400. A missing box size
        /// stays 0, which makes Start use the default box size.
        /// </summary>
        void LoadFromWindowProperties()
        {
            IsLivePreviewMode = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_IS_LIVE_PREVIEW") != IntPtr.Zero;
            WindowItem.WindowShouldHaveTaskbar = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_TASKBAR_BUTTON") != IntPtr.Zero;
            OriginalWindowXPos = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_X_POS").ToInt32();
            OriginalWindowYPos = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_Y_POS").ToInt32();
            OriginalWindowXSize = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_X_SIZE").ToInt32();
            if (OriginalWindowXSize <= 0) OriginalWindowXSize = 400;
            OriginalWindowYSize = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_Y_SIZE").ToInt32();
            if (OriginalWindowYSize <= 0) OriginalWindowYSize = 400;
            originalNonResizeWinRect = new Win32Native.RECT(OriginalWindowXPos, OriginalWindowYPos, OriginalWindowXPos + OriginalWindowXSize, OriginalWindowYPos + OriginalWindowYSize); // will be updated by shrinkmanageritem.start()
            wasMaximized = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_MAXIMIZED") != IntPtr.Zero;
            shrinkXPos = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_X_POS").ToInt32();
            shrinkYPos = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_Y_POS").ToInt32();
            shrinkXSize = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_X_SIZE").ToInt32();
            if (shrinkXSize <= 0) shrinkXSize = 0;
            shrinkYSize = Win32Native.GetProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_Y_SIZE").ToInt32();
            if (shrinkYSize <= 0) shrinkYSize = 0;
        }

        void RemoveWindowProperties()
        {
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_ENABLED");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_TASKBAR_BUTTON");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_IS_LIVE_PREVIEW");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_MAXIMIZED");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_X_POS");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_Y_POS");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_X_SIZE");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_WIN_Y_SIZE");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_X_POS");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_Y_POS");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_X_SIZE");
            Win32Native.RemoveProp(WindowItem.Hwnd, "PROP_WINDOWTOP_SHRINK_GUI_Y_SIZE");
        }

        /// <summary>
        /// Without the full version nothing is loaded, so live preview, ratio keeping, mouse
        /// interaction and auto-move keep their current values. Per-window settings override the
        /// global live preview and ratio flags only.
        /// </summary>
        void LoadDefaultSettings()
        {
            if (!ActivationManager.IsFullVersion) return;
            if (WindowItem.HaveSpecificSettings)
            {
                IsLivePreviewMode = WindowItem.WindowSettings.FeaturesSettings.ShrinkMode.EnableLivePreview;
                KeepResizeRatio = WindowItem.WindowSettings.FeaturesSettings.ShrinkMode.KeepResizeRatio;
            }
            else
            {
                IsLivePreviewMode = Values.Features.Shrink.EnableLivePreview;
                KeepResizeRatio = Values.Features.Shrink.KeepResizeRatio;
            }
            IsMouseInteract = Values.Features.Shrink.EnableMouseInteract;
            IsAutoMoveEnabled = Values.Features.Shrink.AutoPosition;
            defaultSettingsLoaded = true;
        }

        /// <summary>
        /// With a box open, features are switched on or off directly. Without one, only the flags
        /// change, and they take effect at the next Start.
        /// </summary>
        public void OnActivationStateChanged()
        {
            if (ActivationManager.IsFullVersion)
            {
                if (ShrinkBoxItem != null)
                {
                    if (!IsLivePreviewMode && Values.Features.Shrink.EnableLivePreview)
                        EnableLivePreview();
                    if (!KeepResizeRatio && Values.Features.Shrink.KeepResizeRatio)
                        EnableKeepScaleRatio();
                }
                else
                {
                    IsLivePreviewMode = Values.Features.Shrink.EnableLivePreview;
                    KeepResizeRatio = Values.Features.Shrink.KeepResizeRatio;
                }
            }
            else
            {
                if (ShrinkBoxItem != null)
                {
                    if (IsLivePreviewMode)
                        DisableLivePreview();
                    if (KeepResizeRatio)
                        DisableKeepScaleRatio();
                }
                else
                    IsLivePreviewMode = KeepResizeRatio = false;
            }
        }
        #endregion

        /// <summary>
        /// Clearing the flag makes the next Start reload the default settings.
        /// </summary>
        public void UnloadDefaultSettings()
        {
            defaultSettingsLoaded = false;
        }

        /// <summary>
        /// Order matters here: the original monitor and the normal placement rect are captured
        /// before the early return, so a second call with a box already open still refreshes them
        /// for the later unhide. The box must be shown before the original window is hidden, and
        /// the window properties are written only after the box is registered in shrinkBoxItems.
        /// </summary>
        public void Start(Action onSuccess = null, Action<string> onFailure = null, bool updatePosition = true)
        {
            log.Info("Start shrinking WindowItem");

            originalWindowMonitor = WindowItem.MonitorInfoEx.Clone();

            // we'll need to alter anyway
            Win32Native.WINDOWPLACEMENT placement = new Win32Native.WINDOWPLACEMENT();
            Win32Native.GetWindowPlacement(WindowItem.Hwnd, ref placement);
            originalNonResizeWinRect = placement.NormalPosition;

            if (!defaultSettingsLoaded) LoadDefaultSettings();

            if (ShrinkBoxItem != null) return; // if a shrink window already exists this goes to hint mode

            ShrinkBoxItem = new ShrinkBoxItem(this);
            if (IsMouseInteract) OnMouseInteractEnabled();
            else OnMouseInteractDisabled();
            // applying the settings from the current screen or new screen, update the position with current screen status
            // (means asuming that it will still have the same dimensions as before)
            if (shrinkXSize == 0 || shrinkYSize == 0)
            {
                shrinkXSize = shrinkYSize = Values.Features.Shrink.ShrinkDefaultSize;
                shrinkMinimumXYSize = (int)ShrinkBoxItem.Width;
                shrinkLastMonitorInfoEx = WindowItem.MonitorInfoEx.Clone();
            }
            // In recovery the minimum size is taken in virtual units, because the sizes read back
            // from the window properties are not recalculated from the live window.
            if (recoveryMode) shrinkMinimumXYSize = (int)ShrinkBoxItem.Width.DpiXConvertToVirtual();
            string errorMessage;
            if (updatePosition && !recoveryMode)
            {
                if (KeepResizeRatio)
                {
                    // Recalculating only when the window size differs from the one stored at the
                    // last shrink keeps the box size stable when shrinking the same window again.
                    if (OriginalWindowXSize != WindowItem.XSize || OriginalWindowYSize != WindowItem.YSize) // to save calculations
                        CalculateSize();
                }
                // update the position only if shrink position was not yet calculated or the value is offscreen (prolly because of screen resolution changed)
                bool calculatePosition = !positionCalculated; // also allow new calculation if monitor resolutions changed
                // A position already calculated this session is reused unless no monitor contains
                // the saved box rect anymore, for example after a resolution or monitor change.
                if (!calculatePosition)
                {
                    Win32Native.RECT shrinkRect = new Win32Native.RECT(shrinkXPos, shrinkYPos, shrinkXPos + shrinkXSize, shrinkYPos + shrinkYSize);
                    if (Win32Native.MonitorFromRect(ref shrinkRect, Win32Native.MonitorOptions.MONITOR_DEFAULTTONULL) == IntPtr.Zero)
                        calculatePosition = true;
                }
                if (calculatePosition)
                {
                    CalculatePosition();
                    positionCalculated = true;
                }
                // these will be saved for window recovery mode based on last the shrink window rectangles
                OriginalWindowXPos = WindowItem.X;
                OriginalWindowYPos = WindowItem.Y;
                OriginalWindowXSize = WindowItem.XSize;
                OriginalWindowYSize = WindowItem.YSize;
            }
            SetMinimumSize();

            bool livePreviewMode = IsLivePreviewMode;
            if (!recoveryMode)
            {
                if (livePreviewMode)
                {
                    // If hiding for live preview fails, IsLivePreviewMode is switched off here and
                    // the non-live hide below runs instead, so the shrink still goes ahead.
                    livePreviewMode = HideOriginalWindowForLivePreview(); // live preview may fail, in that case I don't want it to fail all together, it will switch to insane mode (like fake hiding)
                    IsLivePreviewMode = livePreviewMode;
                }
            }

            // the user may set their settings fine when the shrink box was opened last time, but when they open it again from a different monitor and set their settings fine
            // it may not be the same as last time, the shrink box will be shown seamlessly on the current monitor
            if (shrinkLastMonitorInfoEx.rcMonitor.Left != originalWindowMonitor.rcMonitor.Left || shrinkLastMonitorInfoEx.rcMonitor.Top != originalWindowMonitor.rcMonitor.Top)
            {
                shrinkXPos += (originalWindowMonitor.rcMonitor.Left - shrinkLastMonitorInfoEx.rcMonitor.Left);
                shrinkYPos += (originalWindowMonitor.rcMonitor.Top - shrinkLastMonitorInfoEx.rcMonitor.Top);
                if (shrinkXPos < originalWindowMonitor.rcMonitor.Left) shrinkXPos = originalWindowMonitor.rcMonitor.Left;
                if (shrinkYPos < originalWindowMonitor.rcMonitor.Top) shrinkYPos = originalWindowMonitor.rcMonitor.Top;
                if (shrinkXPos + shrinkXSize > originalWindowMonitor.rcMonitor.Right) shrinkXPos = originalWindowMonitor.rcMonitor.Right - shrinkXSize;
                if (shrinkYPos + shrinkYSize > originalWindowMonitor.rcMonitor.Bottom) shrinkYPos = originalWindowMonitor.rcMonitor.Bottom - shrinkYSize;
            }

            // apply the current screen
            if (!ShrinkBoxItem.Show(shrinkXPos, shrinkYPos, shrinkXSize, shrinkYSize, out errorMessage))
            {
                ShrinkBoxItem.Close();
                ShrinkBoxItem = null;
                // The window hidden above for live preview is shown again.
                if (!recoveryMode && livePreviewMode) UnHideOriginalWindow();
                if (onFailure != null) onFailure(errorMessage);
                return;
            }

            // hiding the window will be after the Show of the shrinkboxitem so we dont end up with a flicker of original window shrink in the middle of the screen
            // original window was screenshot when the sizechange activied
            if (!recoveryMode && !livePreviewMode)
                HideOriginalWindowForNonLivePreview();

            // a problem may occur here
            AutoMovableWinsManager.AddScreenStaticElementHwnd(ShrinkBoxItem.Hwnd);
            if (IsAutoMoveEnabled)
                EnableAutoPosition();

            // Adding only after a successful Show keeps HaveShrinkBoxItems and the overlap check
            // in CalculatePosition limited to boxes that are on screen.
            shrinkBoxItems.Add(ShrinkBoxItem);
            // In recovery the properties are already on the window and were the source of these
            // values, so they are not written again.
            if (!recoveryMode)
                SaveWindowProperties();
            // Recovery applies only to the first Start; later Starts on this object recalculate
            // size and position as normal.
            recoveryMode = false;

            if (onSuccess != null) onSuccess();
        }

        /// <summary>
        /// Runs off the UI thread after a 2 second delay so the box reaches its position first.
        /// Without the full version it does nothing. An already registered element is never added
        /// twice.
        /// </summary>
        public void EnableAutoPosition()
        {
            WpfHelpers.RunInNonUiThread(() =>
            {
                Thread.Sleep(2000); // since the shrinkbox window will go to its position, we delay for a couple of  seconds

                if (!ActivationManager.IsFullVersion) return;

                IsAutoMoveEnabled = true; // if the event was called
                if (ShrinkBoxItem == null) return;
                if (_wpfWindowScreenElement != null) return;

                _wpfWindowScreenElement = AutoMovableWinsManager.AddAutoMoveableWindow(ShrinkBoxItem, ShrinkBoxItem.Hwnd, shrinkXPos, shrinkYPos, false);
            }, true);
        }

        /// <summary>
        /// Also waits 2 seconds, so a disable issued right after an enable runs after it.
        /// </summary>
        public void DisableAutoPosition()
        {
            WpfHelpers.RunInNonUiThread(() =>
            {
                Thread.Sleep(2000); // will wait untill the window moved no matter the new position is
                IsAutoMoveEnabled = false; // if the event was called
                if (_wpfWindowScreenElement == null) return;
                if (ShrinkBoxItem == null) return;
                AutoMovableWinsManager.DeleteWindowElement(ShrinkBoxItem);
                _wpfWindowScreenElement = null;
            }, true);
        }

        #region Auto Moving/Snapping
        // direct movings from the user or snapping was not auto moving, it went to the snap position with the help of the OnMouseMove message, which is not a problem
        public void OnPosChanging()
        {
            // Read once, since DisableAutoPosition may clear the field from another thread.
            var element = _wpfWindowScreenElement;
            if (element != null)
            {
                Win32Native.RECT shrinkPos = new Win32Native.RECT();
                Win32Native.GetWindowRect(ShrinkBoxItem.Hwnd, ref shrinkPos);
                element.AutoMove = false;
                element.StartX = shrinkPos.Left;
                element.StartY = shrinkPos.Top;
                element.X = shrinkPos.Left;
                element.Y = shrinkPos.Top;
                element.XSize = shrinkPos.Right - shrinkPos.Left;
                element.YSize = shrinkPos.Bottom - shrinkPos.Top;
            }
        }

        public void OnPosChangeFinished()
        {
            if (_wpfWindowScreenElement == null) return;
            _wpfWindowScreenElement.AutoMove = true;
        }
        #endregion

        #region Stopping shrink mode stuff
        public void UpdateShrinkPosFromShrinkItem()
        {
            shrinkXPos = ShrinkBoxItem.CurrentCurrentShrinkBoxRect.Left;
            shrinkYPos = ShrinkBoxItem.CurrentCurrentShrinkBoxRect.Top;
            shrinkXSize = (int)ShrinkBoxItem.Width;
            shrinkYSize = (int)ShrinkBoxItem.Height;
        }

        /// <summary>
        /// Does nothing if no box is open. Otherwise it unregisters the box from auto-moving,
        /// stores its position, size and monitor for the next Start, and then closes it.
        /// </summary>
        private void CloseShrinkBoxItem()
        {
            if (ShrinkBoxItem == null) return;
            AutoMovableWinsManager.DeleteStaticScreenElementHwnd(ShrinkBoxItem.Hwnd);
            AutoMovableWinsManager.DeleteWindowElement(ShrinkBoxItem); // important! will be deleted only for this shrinkmanageritem (actually not important, the 2 objects are kappa)
            _wpfWindowScreenElement = null;
            UpdateShrinkPosFromShrinkItem();
            shrinkLastMonitorInfoEx = ShrinkBoxItem.CurrentMonitorInfoEx.Clone();
            shrinkBoxItems.Remove(ShrinkBoxItem);
            ShrinkBoxItem.Close();
            ShrinkBoxItem = null;
        }

        /// <summary>
        /// The box is closed first because closing stores the box's final position and monitor,
        /// which UnHideOriginalWindow reads. The window properties are removed last, so a lost box
        /// cannot be recovered after this.
        /// </summary>
        public void Stop(bool minimizeWindow = false, bool notifyStopped = false)
        {
            CloseShrinkBoxItem();
            if (!minimizeWindow) UnHideOriginalWindow();
            else RestoreWindowAndMinimize();
            RemoveWindowProperties();
            if (notifyStopped) WindowItem.NotifyShrinkEnabled(false, false);
        }
        #endregion

        #region Starting shrink mode stuff
        // keep in mind that these will be applied only for the current window and will go back to default settings of shrinking for the new window
        #region WPF Calculations
        void SetMinimumSize()
        {
            // minimum will be applied to the other size with the keepresizeratio
            if (KeepResizeRatio)
            {
                if (shrinkXSize >= shrinkYSize)
                {
                    ShrinkBoxItem.MinHeight = shrinkMinimumXYSize;
                    ShrinkBoxItem.MinWidth = (double)shrinkXSize / shrinkYSize * shrinkMinimumXYSize;
                }
                else
                {
                    ShrinkBoxItem.MinWidth = shrinkMinimumXYSize;
                    ShrinkBoxItem.MinHeight = (double)shrinkYSize / shrinkXSize * shrinkMinimumXYSize;
                }
            }
            else ShrinkBoxItem.MinHeight = ShrinkBoxItem.MinWidth = shrinkMinimumXYSize;
        }

        /// <summary>
        /// With the ratio kept, the box's shorter side keeps its value and the other side is
        /// rebuilt from the window's aspect, using the DWM frame rect when it is available.
        /// Example: shrinkYSize 150 and a 1600x900 window give shrinkXSize 266. Without the ratio
        /// the current box size is converted to real pixels.
        /// </summary>
        void CalculateSize()
        {
            if (KeepResizeRatio)
            {
                int originalWindowXSize = WindowItem.XSize; // if dwm is called, the position and size recalculated
                int originalWindowYSize = WindowItem.YSize;
                Win32Native.RECT originalWindowRect = new Win32Native.RECT();
                if (Win32Wrapper.DwmGetWindowRect(WindowItem.Hwnd, ref originalWindowRect))
                {
                    originalWindowXSize = originalWindowRect.Right - originalWindowRect.Left;
                    originalWindowYSize = originalWindowRect.Bottom - originalWindowRect.Top;
                }
                if (originalWindowXSize >= originalWindowYSize)
                {
                    shrinkYSize = shrinkXSize * shrinkYSize / shrinkXSize;
                    shrinkXSize = (int)((double)shrinkYSize / originalWindowYSize * originalWindowXSize);
                }
                else
                {
                    shrinkXSize = shrinkYSize * shrinkXSize / shrinkYSize;
                    shrinkYSize = (int)((double)shrinkXSize / originalWindowXSize * originalWindowYSize);
                }
            }
            else
            {
                shrinkXSize = (int)ShrinkBoxItem.Width.DpiXConvertToReal(); // ShrinkButton.Width was updated by the window recovery
                shrinkYSize = (int)ShrinkBoxItem.Height.DpiYConvertToReal();
            }
        }

        /// <summary>
        /// Centres the box on the original window, then steps it 20 units right and down until its
        /// top-left corner matches no other open box. Example: window at 0,0 sized 1000x800 with a
        /// 200x200 box gives 400,300; if another box sits at 400,300 this becomes 420,320 and the
        /// scan restarts.
        /// </summary>
        void CalculatePosition()
        {
            shrinkXPos = (int)((WindowItem.X + WindowItem.XSize / 2) - WpfHelpers.DpiXConvertToReal(shrinkXSize / 2));
            shrinkYPos = (int)((WindowItem.Y + WindowItem.YSize / 2) - WpfHelpers.DpiYConvertToReal(shrinkYSize / 2));
            // avoid having windows on same spot when shrinking: this may result in unexpected results because the user may not notice that a shrink box is hidden beneath the other one
            bool redo;
            do
            {
                redo = false;
                foreach (ShrinkBoxItem shrinkBoxRenderItem in shrinkBoxItems.Where(shrinkBoxRenderItem => shrinkBoxRenderItem != ShrinkBoxItem))
                {
                    if (shrinkXPos == shrinkBoxRenderItem.CurrentCurrentShrinkBoxRect.Left && shrinkYPos == shrinkBoxRenderItem.CurrentCurrentShrinkBoxRect.Top)
                    {
                        // move to an random or set offset instead
                        shrinkXPos += (int)20d.DpiXConvertToReal();
                        shrinkYPos += (int)20d.DpiXConvertToReal();
                        redo = true;
                        // Leaving the foreach after a move restarts the scan from the first box,
                        // because the new position may now collide with a box already checked.
                        break; // this is for preventing redoing
                    }
                }
            } while (redo);
        }
        #endregion
        #endregion

        #region Hiding and unhiding the original window
        public void ReHideOriginalWindow()
        {
            if (IsLivePreviewMode) HideOriginalWindowForLivePreview();
            else HideOriginalWindowForNonLivePreview();
        }

        #region Restoring from Shrink
        /// <summary>
        /// When the box ended on another monitor than the window started on, the window is centred
        /// on the box's last monitor. A maximized window is shifted by the monitor offset instead;
        /// a normal window is clamped to that monitor's work area, which shrinks its size if it
        /// overflows on the right or bottom.
        /// </summary>
        public void UnHideOriginalWindow()
        {
            bool transformed = false;
            Win32Native.POINT adjustedPoint;
            if (originalWindowMonitor.rcMonitor.Left != shrinkLastMonitorInfoEx.rcMonitor.Left || originalWindowMonitor.rcMonitor.Top != shrinkLastMonitorInfoEx.rcMonitor.Top)
            {
                // calculate the middle of the window for the nre monitor
                adjustedPoint = Win32Wrapper.CalculateCenter(new Win32Native.RECT(shrinkLastMonitorInfoEx.rcMonitor.Left, shrinkLastMonitorInfoEx.rcMonitor.Top, shrinkLastMonitorInfoEx.rcMonitor.Right, shrinkLastMonitorInfoEx.rcMonitor.Bottom), originalNonResizeWinRect);
                // The normal-position rect keeps its width and height and only moves to the
                // centred point.
                originalNonResizeWinRect = new Win32Native.RECT(adjustedPoint.X, adjustedPoint.Y, adjustedPoint.X + (originalNonResizeWinRect.Right - originalNonResizeWinRect.Left), adjustedPoint.Y + (originalNonResizeWinRect.Bottom - originalNonResizeWinRect.Top));

                if (wasMaximized)
                {
                    OriginalWindowXPos += (shrinkLastMonitorInfoEx.rcMonitor.Left - originalWindowMonitor.rcMonitor.Left);
                    OriginalWindowYPos += (shrinkLastMonitorInfoEx.rcMonitor.Top - originalWindowMonitor.rcMonitor.Top);
                }
                else
                {
                    // middle position
                    OriginalWindowXPos = adjustedPoint.X;
                    OriginalWindowYPos = adjustedPoint.Y;

                    if (OriginalWindowXPos < shrinkLastMonitorInfoEx.rcWork.Left) OriginalWindowXPos = shrinkLastMonitorInfoEx.rcWork.Left;
                    if (OriginalWindowYPos < shrinkLastMonitorInfoEx.rcWork.Top) OriginalWindowYPos = shrinkLastMonitorInfoEx.rcWork.Top;
                    if (OriginalWindowXPos + OriginalWindowXSize > shrinkLastMonitorInfoEx.rcWork.Right) OriginalWindowXSize = shrinkLastMonitorInfoEx.rcWork.Right - OriginalWindowXPos;
                    if (OriginalWindowYPos + OriginalWindowYSize > shrinkLastMonitorInfoEx.rcWork.Bottom) OriginalWindowYSize = shrinkLastMonitorInfoEx.rcWork.Bottom - OriginalWindowYPos;
                }
                transformed = true;
            }

            // unhide in live preview mode
            if (IsLivePreviewMode)
            {
                Win32Wrapper.WinMove(WindowItem.Hwnd, OriginalWindowXPos, OriginalWindowYPos);
                Win32Wrapper.ShowWindowNoAnimation(WindowItem.Hwnd, 4, true); // going to a state like it was not minimized
                if (wasMaximized)
                {
                    // For a maximized window the normal rect is set first so that later
                    // un-maximizing returns to the saved size rather than the hidden rect.
                    Win32Native.SetWindowPos(WindowItem.Hwnd, IntPtr.Zero, originalNonResizeWinRect.Left, originalNonResizeWinRect.Top, originalNonResizeWinRect.Right - originalNonResizeWinRect.Left, originalNonResizeWinRect.Bottom - originalNonResizeWinRect.Top, 0); // button rect issue
                    Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.WPF_GetWindowCmdShowCommands.ShowMaximized);
                }
                else if ((Win32Wrapper.GetWindowStyle(WindowItem.Hwnd) & (uint)Win32Native.WindowStyles.WS_MINIMIZE) != 0)
                    Win32Wrapper.WinMove(WindowItem.Hwnd, OriginalWindowXPos, OriginalWindowYPos);
                // Opacity goes back to the user's opacity-mode level when that mode is on,
                // otherwise to fully opaque.
                byte opacityLevel = WindowItem.IsOpacityMode ? WindowItem.OpacityLevel : (byte)255;
                Win32Wrapper.SetWindowOpacity(WindowItem.Hwnd, opacityLevel);
                IsOriginalWinFullyTransparent = false;
                if (WindowItem.WindowShouldHaveTaskbar)
                    Win32Wrapper.EnableWindowTaskbarButton(WindowItem.Hwnd, true); // show it again
                Win32Native.SetForegroundWindow(WindowItem.Hwnd);
            }
            // unhide in non live mode
            else
            {
                // update saved and place rects
                if (transformed)
                {
                    Win32Native.WINDOWPLACEMENT placement = new Win32Native.WINDOWPLACEMENT();
                    Win32Native.GetWindowPlacement(WindowItem.Hwnd, ref placement);
                    placement.NormalPosition = originalNonResizeWinRect; // will result in an update for the placement...
                    if (wasMaximized)
                    {
                        placement.MaxPosition.X = OriginalWindowXPos;
                        placement.MaxPosition.Y = OriginalWindowYPos;
                    }
                    else
                    {
                        placement.MaxPosition.X += shrinkLastMonitorInfoEx.rcMonitor.Left - originalWindowMonitor.rcMonitor.Left;
                        placement.MaxPosition.Y += shrinkLastMonitorInfoEx.rcMonitor.Top - originalWindowMonitor.rcMonitor.Top;
                    }
                    Win32Native.SetWindowPlacement(WindowItem.Hwnd, ref placement);
                }
                // only full opacity
                if (!Win32Wrapper.ShowWindowNoAnimation(WindowItem.Hwnd, 5, false)) // restored state
                    Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.ShowWindowCommands.Show);
                if (wasMaximized)
                {
                    if (!Win32Wrapper.ShowWindowNoAnimation(WindowItem.Hwnd, 3, false)) // maximized state
                        Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.WPF_GetWindowCmdShowCommands.ShowMaximized);
                }
                else
                {
                    if (!Win32Wrapper.ShowWindowNoAnimation(WindowItem.Hwnd, 9, false))
                        Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.ShowWindowCommands.Restore);
                }
                if (WindowItem.WindowShouldHaveTaskbar)
                    Win32Wrapper.EnableWindowTaskbarButton(WindowItem.Hwnd, true); // show it again
                byte opacityLevel = WindowItem.IsOpacityMode ? WindowItem.OpacityLevel : (byte)255;
                Win32Wrapper.SetWindowOpacity(WindowItem.Hwnd, opacityLevel);
                Win32Native.SetForegroundWindow(WindowItem.Hwnd);
            }
        }

        /// <summary>
        /// Counts as restored only if opacity is above 2, the taskbar button is present when the
        /// window should have one, and more than 15% of a window that isn't minimized is on screen.
        /// </summary>
        public bool IsVisibilityRestored()
        {
            // was it fading to 255 or was something wrong so I did not used setwindowpos
            if (Win32Wrapper.GetWindowOpacity(WindowItem.Hwnd) <= 2)
                return false;
            if (WindowItem.WindowShouldHaveTaskbar && !Win32Wrapper.IsWindowHaveTaskbarButton(WindowItem.Hwnd))
                return false;
            // A minimized window sits far off screen while it is where the user put it.
            if (!(Win32Native.IsWindowVisible(WindowItem.Hwnd) && Win32Wrapper.IsWindowMinimized(WindowItem.Hwnd)) && IsWindowIsTooOffscreen(WindowItem))
                return false;
            return true;
        }
        #endregion

        #region Live preview stuff
        /// <summary>
        /// Switches between opacity 0 and 1 only. Even the "not fully transparent" state stays at
        /// 1, so the window remains practically invisible while hidden for live preview. Repeat
        /// calls with the same value do nothing.
        /// </summary>
        public void EnsureOriginalWinFullyTransparent(bool enable = true)
        {
            if (enable == IsOriginalWinFullyTransparent) return;
            Win32Wrapper.SetWindowOpacity(WindowItem.Hwnd, enable ? (byte)0 : (byte)1);
            IsOriginalWinFullyTransparent = enable;
        }

        #region Mouse interaction stuff
        /// <summary>
        /// In mouse-interact mode any change of the window rect is copied into
        /// originalNonResizeWinRect before the box is notified on the UI thread. If the rect is
        /// unchanged, the window is pushed back to its near-offscreen spot.
        /// </summary>
        public void HandleOriginalWindowPosChangeEvents()
        {
            // update original width and height because of windows like skype which resizes in its own,
            // its like the window position called before actual change and above you gets the size from WindowItem which is the unchanged one
            Win32Native.RECT currentRect = new Win32Native.RECT();
            if (!Win32Native.GetWindowRect(WindowItem.Hwnd, ref currentRect))
                return;
            if (IsMouseInteract)
            {
                // trigegred by the user by changing the window
                if (currentRect.Left != originalNonResizeWinRect.Left || currentRect.Top != originalNonResizeWinRect.Top ||
                    currentRect.Right != originalNonResizeWinRect.Right || currentRect.Bottom != originalNonResizeWinRect.Bottom)
                {
                    // update the window rect before trigerring the event
                    originalNonResizeWinRect.Left = currentRect.Left;
                    originalNonResizeWinRect.Top = currentRect.Top;
                    originalNonResizeWinRect.Right = currentRect.Right;
                    originalNonResizeWinRect.Bottom = currentRect.Bottom;

                    WpfHelpers.EnsureRunInUiThread(() => ShrinkBoxItem.OnOriginalWindowSizeChangedEvent(currentRect));
                    // dpx x and y will be calculated in the above event, we have really glitchy/coupled codes here
                }
                else
                    EnsureNearOffscreenPosition(currentRect);
            }
        }

        // when the shrink button is to be triggered but cursor is moved on the ShrinkButton, this will not be triggered but directly the OuterMove in the original window, so they are different
        void OnMouseInteractEnabled()
        {
            var cursorStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/features/shrink_interact_cursor.cur"))?.Stream;
            ShrinkBoxItem.Cursor = cursorStream != null ? new Cursor(cursorStream) : Cursors.Arrow;
        }

        // enabled by options (shortcut, windowsetting, etc)
        public void EnableMouseInteract(Action onSuccess = null, Action onFailure = null)
        {
            // Without the full version a dialog is shown and neither callback runs.
            if (!ActivationManager.IsFullVersion) { YesNoDialog.ShowNotActivatedYesNoDialog(); return; }

            IsMouseInteract = true;
            OnMouseInteractEnabled();
            if (onSuccess != null) onSuccess();
        }

        void OnMouseInteractDisabled()
        {
            ShrinkBoxItem.Cursor = Cursors.Hand;
        }

        public void DisableMouseInteract(Action onDisabled = null)
        {
            WpfHelpers.EnsureRunInUiThread(() =>
            {
                IsMouseInteract = false;
                OnMouseInteractDisabled();
                onDisabled?.Invoke();
            });
        }

        /// <summary>
        /// To avoids triggering tray notification by moving window to top left until it is at the old position
        /// </summary>
        public void EnsureNearOffscreenPosition()
        {
            Win32Native.RECT currentRect = new Win32Native.RECT();
            Win32Native.GetWindowRect(WindowItem.Hwnd, ref currentRect);
            EnsureNearOffscreenPosition(currentRect);
        }

        /// <summary>
        /// The window is placed just past the edge opposite the taskbar. For a left or top taskbar
        /// the window's own width or height is subtracted so it ends up fully beyond that edge.
        /// </summary>
        public void EnsureNearOffscreenPosition(Win32Native.RECT currentRect)
        {
            int x, y;
            Win32Native.RECT currentSizeRect;
            switch (taskBarLocation)
            {
                case Win32Wrapper.TaskBarLocation.Bottom:
                    // check added because of full screen programs which hide the taskbar at the bottom and I'm not sure if MoveWindow accepts negative value for ensuring non-offscreen position
                    x = nearOffscreenX; y = nearOffscreenY;
                    break;
                case Win32Wrapper.TaskBarLocation.Left:
                    currentSizeRect = new Win32Native.RECT();
                    Win32Wrapper.DwmGetWindowRectVirtual(WindowItem.Hwnd, ref currentSizeRect);
                    x = nearOffscreenX - (currentSizeRect.Right - currentSizeRect.Left);
                    y = nearOffscreenY;
                    break;
                case Win32Wrapper.TaskBarLocation.Top:
                    currentSizeRect = new Win32Native.RECT();
                    Win32Wrapper.DwmGetWindowRectVirtual(WindowItem.Hwnd, ref currentSizeRect);
                    x = nearOffscreenX;
                    y = nearOffscreenY - (currentSizeRect.Bottom - currentSizeRect.Top);
                    break;
                default: // right (remeber pictures of the default windows 7 display settings)
                    x = nearOffscreenX;
                    y = nearOffscreenY;
                    break;
            }
            // Moves only when the window is 4 or more pixels from the target, so small jitter does
            // not trigger repeated SetWindowPos calls. SWP_NOSENDCHANGING keeps this move from
            // being vetoed or adjusted by the window.
            if (Math.Abs(x - currentRect.Left) >= 4 || Math.Abs(y - currentRect.Top) >= 4)
            {
                log.Info($"Moving original window to near hidden position: ({x},{y}) (previous position: ({currentRect.Left},{currentRect.Top})");
                Win32Native.SetWindowPos(WindowItem.Hwnd,
                IntPtr.Zero,
                x,
                y,
                0,
                0,
                Win32Native.SetWindowPosFlags.SWP_NOSIZE | Win32Native.SetWindowPosFlags.SWP_NOZORDER | Win32Native.SetWindowPosFlags.SWP_NOACTIVATE | Win32Native.SetWindowPosFlags.SWP_NOSENDCHANGING);
            }
        }
        #endregion

        #region Hide Windows
        // StartupShrinkWindows may cause a window flicker at the monitor1 mid site which hasnt been resolved by transparency, but actually its ok as for the default settings but not when you activate the other startup configs again
        bool HideOriginalWindowForLivePreview()
        {
            if (!Win32Wrapper.EnableWindowTaskbarButton(WindowItem.Hwnd, false)) // hide taskbar button, this may show it again if wasn't visible originally
                log.Warn("Failed to remove taskbar button from the window");
            if (!Win32Wrapper.SetWindowOpacity(WindowItem.Hwnd, 0))
            {
                log.Error("Win32Wrapper.SetWindowOpacity failed");
                return false;
            }
            IsOriginalWinFullyTransparent = true;
            wasMaximized = (WindowItem.WindowStyle & (uint)Win32Native.WindowStyles.WS_MAXIMIZE) != 0;
            IntPtr primaryMonitorHandle = Win32Wrapper.GetPrimaryMonitorHandle();
            Win32Native.MONITORINFOEX primaryMonitorInfo = new Win32Native.MONITORINFOEX();
            Win32Native.GetMonitorInfo(primaryMonitorHandle, primaryMonitorInfo); // it has its own info I mean
            // A maximized window is restored first so its real normal rect can be read. The
            // primary work area then serves as the hidden rect.
            if (wasMaximized)
            {
                Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.ShowWindowCommands.Restore);
                Win32Native.GetWindowRect(WindowItem.Hwnd, ref originalNonResizeWinRect);
                originalWinHiddenRectForLivePreview = primaryMonitorInfo.rcWork.Clone(); // so no effect on screen will be on window when transparent
            }
            else
            {
                Win32Native.GetWindowRect(WindowItem.Hwnd, ref originalNonResizeWinRect);
                // we'll need a transformed hidden location
                IntPtr originalMonitor = Win32Native.MonitorFromRect(ref originalNonResizeWinRect, Win32Native.MonitorOptions.MONITOR_DEFAULTTONEAREST);

                if (originalMonitor == primaryMonitorHandle)
                    originalWinHiddenRectForLivePreview = originalNonResizeWinRect.Clone(); // so no effect on screen will be on window when transparent
                else
                {
                    Win32Native.MONITORINFOEX originalMonitorInfo = new Win32Native.MONITORINFOEX();
                    Win32Native.GetMonitorInfo(originalMonitor, originalMonitorInfo);
                    // get rect ratio location on primary monitor
                    int primaryMonitorWidth = primaryMonitorInfo.rcMonitor.Right - primaryMonitorInfo.rcMonitor.Left;
                    int primaryMonitorHeight = primaryMonitorInfo.rcMonitor.Bottom - primaryMonitorInfo.rcMonitor.Top;
                    int originalMonitorWidth = originalMonitorInfo.rcMonitor.Right - originalMonitorInfo.rcMonitor.Left;
                    int originalMonitorHeight = originalMonitorInfo.rcMonitor.Bottom - originalMonitorInfo.rcMonitor.Top;
                    originalWinHiddenRectForLivePreview.Left = (int)((double)(originalNonResizeWinRect.Left - originalMonitorInfo.rcMonitor.Left) / originalMonitorWidth * primaryMonitorWidth + primaryMonitorInfo.rcMonitor.Left);
                    originalWinHiddenRectForLivePreview.Right = (int)((double)(originalNonResizeWinRect.Right - originalMonitorInfo.rcMonitor.Left) / originalMonitorWidth * primaryMonitorWidth + primaryMonitorInfo.rcMonitor.Left);
                    originalWinHiddenRectForLivePreview.Top = (int)((double)(originalNonResizeWinRect.Top - originalMonitorInfo.rcMonitor.Top) / originalMonitorHeight * primaryMonitorHeight + primaryMonitorInfo.rcMonitor.Top);
                    originalWinHiddenRectForLivePreview.Bottom = (int)((double)(originalNonResizeWinRect.Bottom - originalMonitorInfo.rcMonitor.Top) / originalMonitorHeight * primaryMonitorHeight + primaryMonitorInfo.rcMonitor.Top);
                }
            }

            // move to the hidden position
            // move the windows to primary monitor seamlessly first (sometimes NFS most wanted glitches DX9 stuff to another monitor when we move the window to outside of the screen)
            Win32Native.SetWindowPos(WindowItem.Hwnd, IntPtr.Zero, originalWinHiddenRectForLivePreview.Left, originalWinHiddenRectForLivePreview.Top, originalWinHiddenRectForLivePreview.Right - originalWinHiddenRectForLivePreview.Left, originalWinHiddenRectForLivePreview.Bottom - originalWinHiddenRectForLivePreview.Top, 0);
            UpdateNearOffscreenPos();
            EnsureNearOffscreenPosition();
            IsLivePreviewMode = true;
            return true;
        }

        /// <summary>
        /// wasMaximized is read only when the window is not yet in shrink mode, so a re-hide does
        /// not pick up the style of an already hidden window. Minimizing before hiding leaves the
        /// window minimized on restore.
        /// </summary>
        void HideOriginalWindowForNonLivePreview()
        {
            if (!WindowItem.IsShrinkMode) wasMaximized = (WindowItem.WindowStyle & (uint)Win32Native.WindowStyles.WS_MAXIMIZE) != 0;
            if (!Win32Wrapper.ShowWindowNoAnimation(WindowItem.Hwnd, 6, false)) // minimized state
                Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.ShowWindowCommands.Minimize); // but not show as minimized, show as hidden
            Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.ShowWindowCommands.Hide);
            IsLivePreviewMode = false;

        }
        #endregion

        #region Close,Restore,Minimize window
        /// <summary>
        /// In live preview the window is moved back to its pre-shrink position before WM_CLOSE, so
        /// a window that saves its position stores that one. If it still exists after one second it
        /// is moved back to the hidden spot. Join makes the caller wait for that second.
        /// </summary>
        public void CloseWindow()
        {
            // in live preview mode, go back to position before closing window (some windows save their screen position to become consistence when you switch between window size modes)
            log.Info("Close window event");
            Win32Native.RECT winPos = new Win32Native.RECT();
            if (IsLivePreviewMode)
            {
                Win32Native.GetWindowRect(WindowItem.Hwnd, ref winPos);
                Win32Wrapper.WinMove(WindowItem.Hwnd, OriginalWindowXPos, OriginalWindowYPos);
            }
            Win32Native.SendMessage(WindowItem.Hwnd, (int)Win32Native.WindowMessage.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            Thread thread = new Thread(() =>
            {
                Thread.Sleep(1000);
                // not closed
                if (Win32Wrapper.WinExists(WindowItem.Hwnd))
                {
                    if (IsLivePreviewMode)
                        Win32Wrapper.WinMove(WindowItem.Hwnd, winPos.Left, winPos.Top);
                    log.Info("Window refused to close");
                }
            });
            thread.Start();
            thread.Join();
        }
        /// <summary>
        /// A live preview window is first put back at its saved position, maximized again if it
        /// was. The taskbar button is re-enabled, then the window is minimized and its opacity
        /// restored; the existing note says the button needs the window minimized.
        /// </summary>
        private void RestoreWindowAndMinimize()
        {
            // restore position (and account for the changed monitors (used in the minimize shrunk windows))
            if (IsLivePreviewMode)
            {
                if (wasMaximized)
                {
                    Win32Native.SetWindowPos(WindowItem.Hwnd, IntPtr.Zero, originalNonResizeWinRect.Left, originalNonResizeWinRect.Top, originalNonResizeWinRect.Right - originalNonResizeWinRect.Left, originalNonResizeWinRect.Bottom - originalNonResizeWinRect.Top, 0); // button rect issue
                    Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.WPF_GetWindowCmdShowCommands.ShowMaximized);
                }
                else
                {
                    Win32Wrapper.WinMove(WindowItem.Hwnd, OriginalWindowXPos, OriginalWindowYPos);
                }
                IsLivePreviewMode = false;
            }
            // it needs to be minimized visually for the restore not to have a glitch with other softwares using quark renderer such as office apps
            if (WindowItem.WindowShouldHaveTaskbar)
                Win32Wrapper.EnableWindowTaskbarButton(WindowItem.Hwnd, true); // it wont work if its not visually minimized ;/
            if (!Win32Wrapper.ShowWindowNoAnimation(WindowItem.Hwnd, 6, false)) // minimized state
                Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.ShowWindowCommands.Minimize);
            Win32Wrapper.SetWindowOpacity(WindowItem.Hwnd, WindowItem.IsOpacityMode ? WindowItem.OpacityLevel : (byte)255); // will be restored when restoring anyway but it may cause a glitch as well
            IsOriginalWinFullyTransparent = false;
        }

        public void MinimizeOtherWindows()
        {
            log.Info("Minimize other windows event");
            WindowManager.MinimizeShrankWindows(WindowItem);
        }
        #endregion

        #region Transparency/Taskbar buttons visibility following shrink (Not really Shrink related methods)
        /// <summary>
        /// Re-shrinks by stopping and starting again with updatePosition false, so the box keeps
        /// its last position and size. Success and failure are reported through
        /// NotifyShrinkEnabled.
        /// </summary>
        public void EnableLivePreview() // work with event for now pls
        {
            log.Info("Enable live preview event");
            Stop(false, false); // restore window without notification, StartupShrinkWindows will get the notification
            WindowItem.NotifyShrinkEnabled(false, true); // because of a bug (or im sleepy) we had to do that again
            IsLivePreviewMode = true;
            Start(() =>
            {
                // this call will be made only when we make the user live preview setting selection because we notified shrink disacbled
                WindowItem.NotifyShrinkEnabled(true, true);
            }, (errorMessage) =>
            {
                App.Instance.ToastManager.ShowError("Failed to re-shrink window due to error: " + errorMessage);
                WindowItem.NotifyShrinkEnabled(false, false);
            },
            false);
        }

        /// <summary>
        /// The window is minimized and then hidden, leaving it in the same state as the non-live
        /// hide.
        /// </summary>
        public void DisableLivePreview()
        {
            log.Info("Disable live preview event");
            RestoreWindowAndMinimize();
            Win32Native.ShowWindow(WindowItem.Hwnd, (int)Win32Native.ShowWindowCommands.Hide);
            IsLivePreviewMode = false;
        }

        public void EnableKeepScaleRatio() // by now I know its not "proportional" resize but ok
        {
            KeepResizeRatio = true;
            // we just want to maintian the longest size (usually width) and just do Scale to the other size, old position though

            // update size and minimum size based on the old width
            double oldLongestSize = ShrinkBoxItem.Width; // ShrinkButton width will be updated by our codes to recover the window to the real state, we want to maintain the longer axis
            // CalculateSize and SetMinimumSize run before the rescale so the new minimum follows
            // the window aspect. The box height then becomes the old width, and the width is
            // scaled from it. Example: an aspect of 266x150 with an old width 200 gives 354x200.
            CalculateSize(); // we want it to be virtual width/height for minimum size
            SetMinimumSize(); // OF COURSE it should be calculated again
            shrinkXSize = (int)((double)shrinkXSize / shrinkYSize * oldLongestSize);
            shrinkYSize = (int)oldLongestSize;

            // bam
            ShrinkBoxItem.Width = shrinkXSize;
            ShrinkBoxItem.Height = shrinkYSize;
            ShrinkBoxItem.UpdateRatio();
        }

        public void DisableKeepScaleRatio()
        {
            KeepResizeRatio = false;
            SetMinimumSize();
        }

        public static bool IsProcessHaveShrinkBoxes(string processName) => shrinkBoxItems.Any(shrinkBoxItem => processName == shrinkBoxItem.ShrinkManager.WindowItem.ProcessName);

        /// <summary>
        /// A window counts as too offscreen when 15% or less of it is still on screen.
        /// </summary>
        public static bool IsWindowIsTooOffscreen(WindowItem windowItem) => Win32Wrapper.CalculateWindowNonOffScreenSpace(windowItem.Hwnd) <= 0.15; // almost screw%90
        #endregion

        /// <summary>
        /// Computes the shared near-offscreen point from the taskbar edge and the monitors inside
        /// the desktop rect. Example with a bottom taskbar and monitors ending at 1080 and 1440, Y
        /// becomes 1439. X becomes 1 if some monitor extends past the desktop's right edge,
        /// otherwise desktop right minus 1.
        /// </summary>
        public static void UpdateNearOffscreenPos()
        {
            taskBarLocation = Win32Wrapper.GetTaskBarLocation();
            Win32Native.RECT desktopWinRect = new Win32Native.RECT();
            Win32Native.GetWindowRect(Win32Native.GetDesktopWindow(), ref desktopWinRect);

            List<Win32Native.MONITORINFOEX> monitors = Win32Wrapper.GetAllMonitors();
            switch (taskBarLocation)
            {
                case Win32Wrapper.TaskBarLocation.Bottom:
                    nearOffscreenY = 0;
                    foreach (Win32Native.MONITORINFOEX monitor in monitors)
                        if (monitor.rcMonitor.Left >= desktopWinRect.Left && monitor.rcMonitor.Right <= desktopWinRect.Right && monitor.rcMonitor.Bottom > nearOffscreenY)
                            nearOffscreenY = monitor.rcMonitor.Bottom;
                    nearOffscreenX = monitors.Any(monitor => monitor.rcMonitor.Right > desktopWinRect.Right) ? 1 : desktopWinRect.Right - 1;
                    if (nearOffscreenY == 0) nearOffscreenY = desktopWinRect.Bottom - 1;
                    else nearOffscreenY--;
                    break;
                case Win32Wrapper.TaskBarLocation.Top:
                    nearOffscreenX = nearOffscreenY = 0;
                    bool topMost = false;
                    foreach (Win32Native.MONITORINFOEX monitor in monitors)
                        if (monitor.rcMonitor.Left >= desktopWinRect.Left && monitor.rcMonitor.Right <= desktopWinRect.Right && monitor.rcMonitor.Top < nearOffscreenY)
                        {
                            nearOffscreenY = monitor.rcMonitor.Top;
                            topMost = true;
                        }
                    // With no monitor above 0, the point falls back to one pixel inside the
                    // desktop top. Otherwise it sits one pixel below the topmost monitor edge.
                    if (!topMost) nearOffscreenY = desktopWinRect.Top + 1;
                    else nearOffscreenY++;
                    break;
                case Win32Wrapper.TaskBarLocation.Right:
                    nearOffscreenX = nearOffscreenY = 0;
                    foreach (Win32Native.MONITORINFOEX monitor in monitors)
                        if (monitor.rcMonitor.Top >= desktopWinRect.Top && monitor.rcMonitor.Bottom <= desktopWinRect.Bottom && monitor.rcMonitor.Right > nearOffscreenX)
                            nearOffscreenX = monitor.rcMonitor.Right;
                    if (nearOffscreenX == 0) nearOffscreenX = desktopWinRect.Right - 1;
                    else nearOffscreenX--;
                    break;
                case Win32Wrapper.TaskBarLocation.Left:
                    nearOffscreenX = nearOffscreenY = 0;
                    bool leftMost = false;
                    foreach (Win32Native.MONITORINFOEX monitor in monitors)
                        if (monitor.rcMonitor.Top >= desktopWinRect.Top && monitor.rcMonitor.Bottom <= desktopWinRect.Bottom && monitor.rcMonitor.Left < nearOffscreenX)
                        {
                            nearOffscreenX = monitor.rcMonitor.Left;
                            leftMost = true;
                        }
                    // Mirrors the top case on the left edge: one pixel inside the desktop left or
                    // inside the leftmost monitor.
                    if (!leftMost) nearOffscreenX = desktopWinRect.Left + 1;
                    else nearOffscreenX++;
                    break;
                // For an unknown taskbar location the bottom-left corner of the desktop is used.
                default:
                    nearOffscreenX = 0; nearOffscreenY = desktopWinRect.Bottom - 1;
                    log.Warn("Interact mode may have issues with the current screens configuration. No offscreen position found");
                    break;
            }
        }

        AutoMovableWinsManager.WpfWindowScreenElement _wpfWindowScreenElement;
        #endregion
        #endregion
    }
}
