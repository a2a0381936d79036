using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using NLog;
using WindowTop.Helpers;
using WindowTop.UI.Features.AutoMove;
using WindowTop.UI.Features.HighlighterBox;
using static WindowTop.Helpers.Win32Native.MonitorOptions;

namespace WindowTop.UI.Features.HoverPreview
{
    public partial class HoverPreviewItem : Window
    {
        /// <summary>
        /// Created on first access and reused by every anchor; each Show call points it at the item
        /// being hovered.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static HoverPreviewItem instance = null;
        
        public static HoverPreviewItem Instance => instance ?? (instance = new HoverPreviewItem());

        #region Fields and Properties

        /// <summary>
        /// Zero means no thumbnail is registered. Hide unregisters it and resets this, so a second
        /// Hide skips the unregister call.
        /// </summary>
        private IntPtr phThumbnailId = IntPtr.Zero;
        /// <summary>
        /// Set on the first Show and kept for the window's lifetime, so the switcher removal runs
        /// only once.
        /// </summary>
        private IntPtr hWnd = IntPtr.Zero;
        private Win32Native.DWM_THUMBNAIL_PROPERTIES dwmThumbnailProperties = new Win32Native.DWM_THUMBNAIL_PROPERTIES
        {
            dwFlags =
                // DWM_TNP_RECTDESTINATION
                0x01 |
                
                // DWM_TNP_OPACITY, so that the thumbnail will follow the opacity level
                0x04 |
                
                // DWM_TNP_VISIBLE, to show
                0x08 |
                
                // DWM_TNP_SOURCECLIENTAREAONLY
                0x10,
            
            fSourceClientAreaOnly = false, 
            fVisible = true,
        };
        
        public int xPreviewSize;
        private IHoverPreviewItem _autoMoveableWindow;
        private Thread previewAnimationThread = null;
        private Win32Native.POINT mousePoint;
        private Stopwatch showExtraPreviewTimer = null;

        #endregion

        private HoverPreviewItem ()
        {
            InitializeComponent();
        }
        
        #region Methods

        /// <summary>
        /// Positions are in physical pixels. The preview goes up-left of the cursor, flips right
        /// when that spot leaves the anchor's monitor, and flips below when the spot above does.
        /// This method always returns true.
        /// </summary>
        private bool CalculatePosition(Win32Native.POINT mousePoint, out int x, out int y, out int xSize, out int ySize)
        {
            // this is very useful when the preview is on top of the desktop taskbar and we don't want to flicker (the existence
            // of the invisible areas) while hovering to the preview, because when you hover over the preview item, it gets moved so
            // the mouse is not anymore near to it, so it gets hidden, then (because it is hidden) there is empty space so you hover over
            // it again and the preview reveals again, it is evil cycle that looks like that the blinking preview is shaking around
            int xDistance = _autoMoveableWindow.PreviewWithBigOffset ? 40 : 5;

            xSize = xPreviewSize;
            // Keeps the source window's aspect ratio, e.g. xSize 520 with a 1920x1080 source gives
            // 520/1920*1080 = 292.5, truncated to 292.
            ySize = (int)(((double)xSize / _autoMoveableWindow.OriginalWindowXSize) * _autoMoveableWindow.OriginalWindowYSize);
            
            // if we are at the edge of the window on its left side
            if (Win32Native.MonitorFromPoint(new Win32Native.POINT(mousePoint.X - xDistance - xSize, mousePoint.Y - xDistance), MONITOR_DEFAULTTONULL) != _autoMoveableWindow.CurrentMonitorHandle)
            {
                x = mousePoint.X + xDistance;

                // we are at the bottom edge
                if (Win32Native.MonitorFromPoint(new Win32Native.POINT(mousePoint.X - xDistance, mousePoint.Y - xDistance - ySize), MONITOR_DEFAULTTONULL) != _autoMoveableWindow.CurrentMonitorHandle)
                {
                    y = mousePoint.Y + xDistance;
                }
                else
                {
                    y = mousePoint.Y - ySize - xDistance;
                }
            }
            else
            {
                // so if we at the border on the right side of it, put it to the left

                x = mousePoint.X - xSize - xDistance;

                // we are at the bottom edge
                if (Win32Native.MonitorFromPoint(new Win32Native.POINT(mousePoint.X - xDistance, mousePoint.Y - xDistance - ySize), MONITOR_DEFAULTTONULL) != _autoMoveableWindow.CurrentMonitorHandle)
                {
                    y = mousePoint.Y + xDistance;
                }
                else
                {
                    y = mousePoint.Y - ySize - xDistance;
                }
            }

            return true;
        }

        public void Show(IHoverPreviewItem autoMoveableWindow, int previewSize)
        {
            _autoMoveableWindow = autoMoveableWindow;
            // Converted to physical pixels because the cursor and monitor checks in
            // CalculatePosition use physical coordinates.
            xPreviewSize = (int)(WpfHelpers.DpiXConvertToReal(previewSize));
            
            Show();
            MoveToTop();
            
            // initialize window data and register the thumbnail
            if (hWnd == IntPtr.Zero)
            {
                hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                Win32Wrapper.RemoveWindowFromProgramSwitcher(hWnd);
            }

            // A new thumbnail is registered on every Show; Hide is the only place that unregisters
            // it.
            var hr = Win32Native.DwmRegisterThumbnail(hWnd, autoMoveableWindow.WindowItem.Hwnd, out phThumbnailId);
            if (hr != 0)
            {
                log.Error("DwmRegisterThumbnail failed with error " + hr);
                return;
            }
            
            Win32Native.GetCursorPos(out mousePoint);

            if (!CalculatePosition(mousePoint, out int x, out int y, out int xSize, out int ySize))
            {
                log.Error("CalculatePosition failed");
                return;
            }
            
            Left = WpfHelpers.DpiXConvertToVirtual(x);
            Top = WpfHelpers.DpiYConvertToVirtual(y);
            Width = WpfHelpers.DpiXConvertToVirtual(xSize); Height = WpfHelpers.DpiYConvertToVirtual(ySize);

            // The destination covers this whole window, relative to its own client area, in pixels.
            dwmThumbnailProperties.rcDestination = new Win32Native.RECT(0, 0, xSize, ySize);
            // Starts fully transparent; the animation loop raises it to 255.
            dwmThumbnailProperties.opacity = 0;
            hr = Win32Native.DwmUpdateThumbnailProperties(phThumbnailId, ref dwmThumbnailProperties);
            if (hr != 0)
            {
                log.Error("DwmUpdateThumbnailProperties failed with error " + hr);
                return;
            }

            // While this runs, the loop fades in and checks the cursor; once stopped, the loop
            // only follows the cursor.
            showExtraPreviewTimer = Stopwatch.StartNew();
            
            previewAnimationThread = new Thread(PreviewAnimationTask);
            previewAnimationThread.Start();
        }

        /// <summary>
        /// Runs every 10 ms until Hide aborts it. Window properties are set on the UI thread, so
        /// each pass goes through RunInUiThread.
        /// </summary>
        private void PreviewAnimationTask()
        {
            while (true)
            {
                WpfHelpers.RunInUiThread(() =>
                {
                    // move the preview item around while you hover over the window
                    Win32Native.GetCursorPos(out mousePoint);
                    if (!CalculatePosition(mousePoint, out int x, out int y, out int xSize, out int ySize))
                    {
                        return;
                    }

                    Left = WpfHelpers.DpiXConvertToVirtual(x);
                    Top = WpfHelpers.DpiYConvertToVirtual(y);
                    
                    // make it fade in for better UX
                    if (showExtraPreviewTimer.IsRunning)
                    {
                        // During the fade, the preview hides itself once the cursor is outside the
                        // anchor's bounds, compared in WPF units.
                        if (WpfHelpers.DpiYConvertToVirtual(mousePoint.Y) < _autoMoveableWindow.WpfWindow.Top
                            || WpfHelpers.DpiYConvertToVirtual(mousePoint.Y) > _autoMoveableWindow.WpfWindow.Top + _autoMoveableWindow.WpfWindow.Height
                            || WpfHelpers.DpiXConvertToVirtual(mousePoint.X) < _autoMoveableWindow.WpfWindow.Left
                            || WpfHelpers.DpiXConvertToVirtual(mousePoint.X) > _autoMoveableWindow.WpfWindow.Left + _autoMoveableWindow.WpfWindow.Width)
                        {
                            Hide();
                            return;
                        }
                        
                        if (showExtraPreviewTimer.ElapsedMilliseconds <= 500)
                        {
                            // Linear over 500 ms, e.g. 250 ms gives 250/500*255 = 127.5, stored as
                            // 127.
                            dwmThumbnailProperties.opacity = (byte)(showExtraPreviewTimer.ElapsedMilliseconds / (500.0) * 255.0);
                        }
                        else
                        {
                            dwmThumbnailProperties.opacity = 255;
                            // Stopping the timer ends both the fade and the cursor-bounds check.
                            showExtraPreviewTimer.Stop();
                        }
                        
                        Win32Native.DwmUpdateThumbnailProperties(phThumbnailId, ref dwmThumbnailProperties);
                    }
                }, true, 1000);
                
                Thread.Sleep(10);
            }
        }

        public void MoveToTop()
        {
            // Setting Topmost to the value it already has does nothing, so it is cleared first to
            // raise the window above other topmost windows again.
            Topmost = false;
            Topmost = true;
        }
        
        /// <summary>
        /// Hides Window.Hide, so this cleanup runs only when called through a HoverPreviewItem
        /// reference. The thread is stopped before the thumbnail it updates is unregistered.
        /// </summary>
        public new void Hide()
        {
            if (previewAnimationThread != null)
            {
                if (previewAnimationThread.IsAlive)
                {
                    previewAnimationThread.Abort();
                }
                previewAnimationThread = null;
            }
            
            if (phThumbnailId != IntPtr.Zero)
            {
                Win32Native.DwmUnregisterThumbnail(phThumbnailId);
                phThumbnailId = IntPtr.Zero;
            }
            base.Hide();
        }

        #endregion
    }
}
