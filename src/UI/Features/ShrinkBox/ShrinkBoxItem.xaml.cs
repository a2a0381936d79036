/*
 * Shows a shrunk, live DWM thumbnail of another window in a small resizable box, and can forward
 * mouse and keyboard input from the box back to that window. Show creates the handle once, hooks
 * WndProcHook into its message loop, sizes and places the box, records its pixel rect and monitor,
 * and registers the thumbnail; Stop only hides the box, while Close releases the thumbnail and
 * hook. WndProcHook keeps the aspect ratio during edge resizing, treats an unmoved press and
 * release as the restore gesture, drags the box, and in mouse-interact mode maps cursor positions
 * onto the original window and posts the input there. Moves, activation and resizes are reported
 * to the ShrinkManagerItem.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using NLog;
using WindowTop.Helpers;
using WindowTop.Logic;
using static WindowTop.Settings;
using WindowTop.UI.Features.AutoMove;
using WindowTop.UI.Features.HoverPreview;

namespace WindowTop.UI.Features.ShrinkBox
{
    /// <summary>
    ///     Interaction logic for ShrinkBoxItem.xaml
    /// </summary>
    public partial class ShrinkBoxItem : Window, IAutoMoveableWindow, IHoverPreviewItem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// DWM thumbnail handle; zero means none is registered. It is released in Close and
        /// before each ReRegisterDwmPreview registers a new one.
        /// </summary>
        private IntPtr phThumbnailId;

        /// <summary>
        /// Restarted on every left button press; the release compares its elapsed time against 500
        /// ms for the restore gesture.
        /// </summary>
        private readonly Stopwatch lastClickTime = new Stopwatch();

        /// <summary>
        /// Width/Height and Height/Width of the box, refreshed by UpdateRatio; they derive one side
        /// from the other while resizing with KeepResizeRatio on.
        /// </summary>
        private double xRatio;
        private double yRatio;

        /// <summary>
        /// Box position in physical pixels saved at a left press and again after a move; an
        /// unchanged position at release means the box was not dragged.
        /// </summary>
        private int lastXPos;
        private int lastYPos;

        /// <summary>
        /// Box size in physical pixels; the input mapping divides the cursor position by these
        /// values.
        /// </summary>
        private int lastXSize;
        private int lastYSize;

        /// <summary>
        /// Last WINDOWPOS this hook corrected; a following WM_WINDOWPOSCHANGING with the same size
        /// is let through untouched.
        /// </summary>
        private Win32Native.WINDOWPOS lastPosition;
        /// <summary>
        /// WMSZ edge code from the latest WM_SIZING; zero means no edge resize is in progress, and
        /// each WM_SETCURSOR resets it to zero.
        /// </summary>
        private long sizingEdge;
        /// <summary>
        /// Hit-test code from the latest WM_SETCURSOR; input is forwarded only while it is
        /// HTCLIENT, so the sizing border stays with the box.
        /// </summary>
        private int mouseLastHitTest;

        /// <summary>
        /// Width in physical pixels of the window rect read right after the handle is first created
        /// in Show.
        /// </summary>
        private int minBoxXySize;

        /// <summary>
        /// Created on the first right-click and reused afterwards; Close closes it.
        /// </summary>
        private ShrinkBoxContextMenu contextMenu;

        private Win32Native.RECT currentShrinkBoxRect;

        /// <summary>
        /// True from a WM_SIZING or a drag until the next WM_SETCURSOR, which then reports
        /// OnPosChangeFinished once.
        /// </summary>
        private bool posChanging;

        /// <summary>
        /// Filled by UpdateCurrentRectAndMonitor for the monitor nearest to the box.
        /// </summary>
        private Win32Native.MONITORINFOEX currentMonitorInfoEx = new Win32Native.MONITORINFOEX();

        public ShrinkManagerItem ShrinkManager { get; }

        #region Properties

        public Win32Native.RECT CurrentCurrentShrinkBoxRect => currentShrinkBoxRect;

        #endregion Properties

        #region IAutoMoveableWindow interface

        /// <summary>
        /// Zero until the first Show creates the handle.
        /// </summary>
        public IntPtr Hwnd { get; private set; } = IntPtr.Zero;

        public Window WpfWindow => this;

        public WindowItem WindowItem => ShrinkManager.WindowItem;

        public int OriginalWindowXSize => ShrinkManager.OriginalWindowXSize;

        public int OriginalWindowYSize => ShrinkManager.OriginalWindowYSize;

        /// <summary>
        /// The larger hover-preview offset is asked for exactly when mouse interaction is on.
        /// </summary>
        public bool PreviewWithBigOffset => ShrinkManager.IsMouseInteract;

        public IntPtr CurrentMonitorHandle { get; private set; }

        public Win32Native.MONITORINFOEX CurrentMonitorInfoEx => currentMonitorInfoEx;

        public IntPtr TargetMonitorHandle => ShrinkManager.WindowItem.Monitor;

        public Win32Native.MONITORINFOEX TargetMonitorInfoEx => ShrinkManager.WindowItem.MonitorInfoEx;

        public PreferredLocation PreferredLocation => PreferredLocation.None;

        public int Priority => 1;

        #endregion IAutoMoveableWindow interface

        /// <summary>
        /// Hook on the box's HwndSource. handled is never set and the result is always zero, so
        /// every message still gets WPF's normal processing; the hook only observes, rewrites its
        /// local msg, wParam and lParam, or posts messages to the original window.
        /// </summary>
        private IntPtr WndProcHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Cleared for presses and drags that belong to the box itself, which keeps them out of
            // the forwarding step below.
            bool sendMessage = true;
            switch (msg)
            {
                #region WindowTop events

                case Win32Native.WM_ACTIVATEAPP:
                    // On any application activation change in live preview mode, the original
                    // window is kept fully transparent when interacting and near its offscreen
                    // position; window properties are saved in either mode.
                    if (ShrinkManager.IsLivePreviewMode)
                    {
                        if (ShrinkManager.IsMouseInteract)
                        {
                            ShrinkManager.EnsureOriginalWinFullyTransparent();
                        }

                        // force keeping original window at offscreen pos where needed
                        ShrinkManager.EnsureNearOffscreenPosition();
                    }

                    ShrinkManager.SaveWindowProperties();
                    break;
                case Win32Native.WM_ACTIVATE:
                    if (ShrinkManager.IsLivePreviewMode)
                    {
                        // force keeping original window at offscreen pos where needed
                        ShrinkManager.EnsureNearOffscreenPosition();
                    }

                    // Losing activation counts as the end of a move or resize.
                    if (wParam.ToInt64() == Win32Native.WA_INACTIVE)
                    {
                        ShrinkManager.OnPosChangeFinished();
                    }
                    break;
                case Win32Native.WM_SIZING:
                    // Marks the start of a resize; the flag is cleared by the next WM_SETCURSOR.
                    posChanging = true;
                    ShrinkManager.OnPosChanging();

                    // Without KeepResizeRatio the edge is not recorded and no size correction
                    // happens.
                    if (!ShrinkManager.KeepResizeRatio)
                    {
                        return IntPtr.Zero;
                    }

                    sizingEdge = wParam.ToInt64();
                    break;
                case Win32Native.WM_WINDOWPOSCHANGING:
                    if (!ShrinkManager.KeepResizeRatio)
                    {
                        return IntPtr.Zero;
                    }

                    // ignore events not coming from sizing
                    if (sizingEdge == 0L)
                    {
                        return IntPtr.Zero;
                    }

                    // The proposed position and size are copied out of lParam, corrected, and
                    // written back at the end so Windows applies the corrected values.
                    var pos = (Win32Native.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(Win32Native.WINDOWPOS));
                    // A proposed size equal to the one set last time needs no correction.
                    if (pos.cx == lastPosition.cx && pos.cy == lastPosition.cy)
                    {
                        return IntPtr.Zero;
                    }

                    // See https://msdn.microsoft.com/en-us/library/windows/desktop/ms632646 and https://msdn.microsoft.com/en-us/library/windows/desktop/ms632602
                    switch (sizingEdge)
                    {
                        case Win32Native.WMSZ_TOP:
                        case Win32Native.WMSZ_TOPRIGHT:
                        case Win32Native.WMSZ_BOTTOM:
                            pos.cx = (int)(pos.cy * xRatio);
                        break;
                        case Win32Native.WMSZ_LEFT:
                        case Win32Native.WMSZ_RIGHT:
                        case Win32Native.WMSZ_BOTTOMLEFT:
                        case Win32Native.WMSZ_BOTTOMRIGHT:
                            pos.cy = (int)(pos.cx * yRatio);
                        break;
                        // Top-left also moves the left edge, so after deriving the width x is
                        // recomputed to keep the right edge fixed: with Left 100 and Width 300 at
                        // scale 1 the right edge is 400, and width 240 gives x 160. A width under
                        // MinWidth becomes MinWidth and the height MinHeight.
                        case Win32Native.WMSZ_TOPLEFT:
                            pos.cx = (int)(pos.cy * xRatio);
                            if (pos.cx < MinWidth)
                            {
                                pos.cx = (int)MinWidth;
                                pos.cy = (int)MinHeight;
                            }
                            pos.x = (int)(WpfHelpers.DpiXConvertToReal(Left) + WpfHelpers.DpiXConvertToReal(Width) - pos.cx);
                        break;
                    }

                    // The corrected size becomes the reference for the duplicate check and for
                    // input mapping, and the stored rect and monitor are refreshed.
                    lastPosition = pos;
                    lastXSize = pos.cx;
                    lastYSize = pos.cy;
                    UpdateCurrentRectAndMonitor();

                    Marshal.StructureToPtr(pos, lParam, true);

                break;
            case Win32Native.WM_SETCURSOR:
                // The first WM_SETCURSOR after a resize or drag ends the position change.
                if (posChanging)
                {
                    ShrinkManager.OnPosChangeFinished();
                    posChanging = false;
                }

                sizingEdge = 0L;
                // For WM_SETCURSOR the low word of lParam is the hit-test code under the cursor.
                mouseLastHitTest = Win32Native.LOWORD(lParam);
                break;

                #endregion WindowTop events

                #region Input events

                case Win32Native.WM_LBUTTONDOWN:
                    // A visible hover preview is raised above other windows on a press.
                    if (HoverPreviewItem.Instance.IsVisible)
                    {
                        HoverPreviewItem.Instance.MoveToTop();
                    }

                    // mouse down looks for double-clicking
                    ResizeMode = ResizeMode.NoResize;
                    // Resizing is off while the button is held and restored on release; the box
                    // position at the press is saved for the comparison on release.
                    lastXPos = (int)WpfHelpers.DpiXConvertToReal(Left);
                    lastYPos = (int)WpfHelpers.DpiYConvertToReal(Top);
                    lastClickTime.Restart();
                    // The press itself never reaches forwarding from here; in interact mode the
                    // click is sent on release instead.
                    sendMessage = false;
                    break;
                case Win32Native.WM_LBUTTONUP:
                    // An unchanged box position on release means a click, not a drag. In interact
                    // mode such a click is rewritten to WM_LBUTTONDOWN with sendMessage still
                    // true, so the forwarding step posts a press and a release to the original
                    // window.
                    ResizeMode = ResizeMode.CanResize;

                    // check if it was a double click
                    if (lastXPos == (int)WpfHelpers.DpiXConvertToReal(Left)
                        && lastYPos == (int)WpfHelpers.DpiYConvertToReal(Top))
                    {
                        // double click !
                        if (!ShrinkManager.IsMouseInteract)
                        {
                            // Outside interact mode, an unmoved box released within 500 ms of the
                            // press restores the original window.
                            if (lastClickTime.Elapsed.TotalMilliseconds <= 500)
                            {
                                ShrinkManager.WindowItem.UnShrinkWindow();
                            }
                        }
                        else if (ShrinkManager.IsMouseInteract)
                        {
                            // Handle this by pretending we got a WM_LBUTTONDOWN instead, forcing the mouse input forwarding
                            // code to run anyway.
                            msg = Win32Native.WM_LBUTTONDOWN;
                        }
                    }
                    else
                    {
                        // update saved position
                        lastXPos = (int)WpfHelpers.DpiXConvertToReal(Left);
                        lastYPos = (int)WpfHelpers.DpiYConvertToReal(Top);
                    }

                    break;

                case Win32Native.WM_MOUSEMOVE:
                    if (ShrinkManager.IsMouseInteract)
                    {
                        // In interact mode each mouse move reasserts the original window's full
                        // transparency.
                        ShrinkManager.EnsureOriginalWinFullyTransparent();
                    }

                    // wParam equal to MK_LBUTTON alone means only the left button is down, so the
                    // box is being dragged.
                    if (wParam.ToInt64() == Win32Native.MK_LBUTTON)
                    {
                        // user is dragging box / move the ShrinkBoxRender box

                        sendMessage = false;
                        try
                        {
                            // DragMove throws InvalidOperationException when the left button is
                            // not pressed; that case is ignored.
                            DragMove();
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        // After the drag the stored rect and monitor are refreshed and the manager
                        // told a move is under way.
                        posChanging = true;
                        UpdateCurrentRectAndMonitor();
                        ShrinkManager.OnPosChanging();
                    }
                    break;

                case Win32Native.WM_MOUSELEAVE:
                    // Leaving the box in live preview mode calls EnsureOriginalWinFullyTransparent
                    // with true in interact mode and keeps the original window near its offscreen
                    // position.
                    if (ShrinkManager.IsLivePreviewMode)
                    {
                        if (ShrinkManager.IsMouseInteract)
                        {
                            ShrinkManager.EnsureOriginalWinFullyTransparent(true);
                        }

                        // force keeping original window at offscreen pos where needed
                        ShrinkManager.EnsureNearOffscreenPosition();
                    }

                    break;

                    #endregion Input events
            }

            // Forwarding runs only in interact mode, for messages not claimed by the box above,
            // while the cursor was last over the client area and the toolbar menu is closed.
            if (ShrinkManager.IsMouseInteract && sendMessage
                && mouseLastHitTest == Win32Native.HTCLIENT // not resizing/dragging ShrinkBoxRender box
                && !WindowManager.ToolBarMenu.IsShown)
            {
                switch (msg)
                {
                    // mouse input
                    case Win32Native.WM_NCHITTEST:

                    // mouse button down/up
                    case Win32Native.WM_LBUTTONUP:
                    case Win32Native.WM_RBUTTONUP:
                    case Win32Native.WM_MBUTTONUP:
                    case Win32Native.WM_XBUTTONUP:
                    case Win32Native.WM_LBUTTONDOWN:
                    case Win32Native.WM_RBUTTONDOWN:
                    case Win32Native.WM_MBUTTONDOWN:
                    case Win32Native.WM_XBUTTONDOWN:
                    case Win32Native.WM_LBUTTONDBLCLK:
                    case Win32Native.WM_RBUTTONDBLCLK:
                    case Win32Native.WM_MBUTTONDBLCLK:
                    case Win32Native.WM_XBUTTONDBLCLK:
                    case Win32Native.WM_MOUSEWHEEL:
                    case Win32Native.WM_MOUSEHWHEEL:

                    // other non keyboard input
                    case Win32Native.WM_NCRBUTTONUP:
                    case Win32Native.WM_NCLBUTTONUP:
                    case Win32Native.WM_NCMBUTTONUP:
                    case Win32Native.WM_NCXBUTTONUP:
                    case Win32Native.WM_NCLBUTTONDBLCLK:
                    case Win32Native.WM_NCRBUTTONDBLCLK:
                    case Win32Native.WM_NCMBUTTONDBLCLK:
                    case Win32Native.WM_NCXBUTTONDBLCLK:
                    case Win32Native.WM_NCLBUTTONDOWN:
                    case Win32Native.WM_NCRBUTTONDOWN:
                    case Win32Native.WM_NCMBUTTONDOWN:
                    case Win32Native.WM_NCMOUSEMOVE:
                    case Win32Native.WM_MOUSEMOVE:
                    case Win32Native.WM_NCMOUSEHOVER:
                    case Win32Native.WM_MOUSEHOVER:
                        // Map the cursor position in the box to the original window
                        Win32Native.POINT cursorPos;
                        // The cursor position in box client pixels becomes a fraction of the box
                        // size, scaled to the original window's outer size and converted to screen
                        // coordinates from its client origin. For a 200x150 box, a cursor at
                        // (50,30) gives 0.25 and 0.2; with a 1600x1200 window that is (400,240).
                        Win32Native.GetCursorPos(out cursorPos);
                        Win32Native.ScreenToClient(Hwnd, ref cursorPos);
                        double percX = cursorPos.X / (double)lastXSize;
                        double percY = cursorPos.Y / (double)lastYSize;
                        var winRect = new Win32Native.RECT();
                        Win32Native.GetWindowRect(ShrinkManager.WindowItem.Hwnd, ref winRect);

                        int winBorderL = 0;
                        int winBorderT = 0;
                        int winWidth = winRect.Right - winRect.Left;
                        int winHeight = winRect.Bottom - winRect.Top;

                        cursorPos.X = (int)(winWidth * percX);
                        cursorPos.Y = (int)(winHeight * percY);
                        Win32Native.ClientToScreen(ShrinkManager.WindowItem.Hwnd, ref cursorPos);

                        // Find the correct child window to send messages to (often not the root window)
                        IntPtr msgHwnd = ShrinkManager.WindowItem.Hwnd;
                        // The screen point may lie over a child control; a child of the same
                        // top-level window receives the message instead when it does not cover the
                        // whole window rect.
                        IntPtr subHwnd = Win32Native.WindowFromPoint(cursorPos);
                        if (subHwnd != IntPtr.Zero
                            && subHwnd != msgHwnd // find child window
                            && Win32Native.GetAncestor(subHwnd, Win32Native.GA_ROOT) == msgHwnd) // sanity check
                        {
                            var subWinRect = new Win32Native.RECT();
                            Win32Native.GetWindowRect(subHwnd, ref subWinRect);
                            if (winRect.Left < subWinRect.Left
                                || winRect.Right > subWinRect.Right
                                || winRect.Top < subWinRect.Top
                                || winRect.Bottom > subWinRect.Bottom)
                            {
                                // Try to calculate from border size
                                Win32Native.RECT clientCoords = new Win32Native.RECT();
                                // The border correction is the size difference between window rect
                                // and client rect: horizontally half of it rounded up, so 15
                                // pixels gives 8; vertically all of it, title bar included.
                                if (Win32Native.GetClientRect(ShrinkManager.WindowItem.Hwnd, ref clientCoords))
                                {
                                    int clientWidth = clientCoords.Right - clientCoords.Left;
                                    int clientHeight = clientCoords.Bottom - clientCoords.Top;
                                    int winWidthTotal = winRect.Right - winRect.Left;
                                    int winHeightTotal = winRect.Bottom - winRect.Top;
                                    winBorderL = (winWidthTotal - clientWidth);
                                    winBorderL -= winBorderL / 2;
                                    winBorderT = (winHeightTotal - clientHeight);
                                }
                                msgHwnd = subHwnd;
                            }
                        }
                        
                        // apply window "padding"/border correction
                        Win32Native.ScreenToClient(msgHwnd, ref cursorPos);
                        // The point is converted into the chosen target's client coordinates, the
                        // border correction subtracted, and the result packed into lParam.
                        cursorPos.X -= winBorderL;
                        cursorPos.Y -= winBorderT;

                        lParam = Win32Native.MAKELPARAM(cursorPos.X, cursorPos.Y);

                        // Keyboard focus moves to the target when it does not already have it.
                        if (msgHwnd != Win32Native.GetFocus())
                        {
                            Win32Native.SetFocus(msgHwnd);
                        }

                        switch (msg)
                        {
                            case Win32Native.WM_MOUSEMOVE:
                                // Forwarded moves get the MK_MBUTTON flag added to their wParam.
                                wParam = new IntPtr(wParam.ToInt64() | Win32Native.MK_MBUTTON);
                                break;

                            // turn wheel scrolling into up/down key presses
                            case Win32Native.WM_MOUSEWHEEL:
                                // A wheel message becomes arrow key presses: a negative delta
                                // gives VK_DOWN, a positive one VK_UP. Two are posted here and the
                                // general post below sends a third, so each wheel message yields
                                // three key presses with an empty lParam.
                                int wheelDelta = Win32Native.HIWORD(wParam.ToInt64());
                                if (wheelDelta != 0)
                                {
                                    msg = Win32Native.WM_KEYDOWN;
                                    lParam = IntPtr.Zero;

                                    wParam = wheelDelta < 0 ? (IntPtr)Win32Native.VK_DOWN : (IntPtr)Win32Native.VK_UP;
                                    for (int i = 0; i < 2; i++)
                                        Win32Native.PostMessage(msgHwnd, msg, wParam, lParam);
                                }
                                break;
                        }

                        // Forward the message to the target window
                        Win32Native.PostMessage(msgHwnd, msg, wParam, lParam);
                        // A forwarded press is followed at once by a release with the same
                        // coordinates, after the target is brought to the foreground, so the
                        // original window receives a complete click.
                        if (msg == Win32Native.WM_LBUTTONDOWN)
                        {
                            // Complete the click with a button release, bringing the target to the foreground first
                            if (Win32Native.GetForegroundWindow() != msgHwnd)
                            {
                                Win32Native.SetForegroundWindow(msgHwnd);
                            }
                            Win32Native.PostMessage(msgHwnd, Win32Native.WM_LBUTTONUP, wParam, lParam);
                        }
                        break;
                    // keyboard input (only send to target Hwnd)
                    case Win32Native.WM_KEYDOWN:
                    case Win32Native.WM_KEYUP:
                        // Key messages go to the original top-level window, never to a child.
                        Win32Native.PostMessage(ShrinkManager.WindowItem.Hwnd, msg, wParam, lParam);
                        break;

                    default:
                        break;
                }
            }

            return IntPtr.Zero;
        }
        #region Constructor

        public ShrinkBoxItem(ShrinkManagerItem shrinkManager)
        {
            InitializeComponent();
            // When the configured default size is smaller than the XAML width or height, the box
            // becomes a square of that size.
            if (Values.Features.Shrink.ShrinkDefaultSize < Width || Values.Features.Shrink.ShrinkDefaultSize < Height)
            {
                Width = Height = Values.Features.Shrink.ShrinkDefaultSize;
            }

            ShrinkManager = shrinkManager;
        }
        #endregion

        #region Public methods
        public void OnOriginalWindowSizeChangedEvent(Win32Native.RECT newWinRect)
        {
            DwmResizeThumbnail();
        }

        public void UpdateRatio()
        {
            // The ratios feed the aspect correction in WM_WINDOWPOSCHANGING; Show refreshes them
            // right after setting the size.
            xRatio = Width / Height;
            yRatio = Height / Width;
        }

        /// <summary>
        /// Return false if it's impossible to render the corresponding preview
        /// </summary>
        /// <returns></returns>
        public bool Show(int xPos, int yPos, int xSize, int ySize, out string errorMessage)
        {
            log.Info("Showing shrink box");
            // Handle creation, the hook, switcher removal and the size reading happen only on the
            // first call; later calls reuse the handle.
            if (Hwnd == IntPtr.Zero)
            {
                Hwnd = new WindowInteropHelper(this).EnsureHandle();

                var source = HwndSource.FromHwnd(Hwnd);
                source?.AddHook(WndProcHook);

                // We want this to not show up in the application switcher
                Win32Wrapper.RemoveWindowFromProgramSwitcher(Hwnd);

                var sizingBorder = new Win32Native.RECT();
                Win32Native.GetWindowRect(Hwnd, ref sizingBorder);
                minBoxXySize = sizingBorder.Right - sizingBorder.Left;
            }
            Width = xSize;
            Height = ySize;
            Left = xPos;
            Top = yPos;

            lastXPos = xPos;
            lastYPos = yPos;
            lastXSize = xSize;
            lastYSize = ySize;
            UpdateRatio();

            Win32Wrapper.WinMove(Hwnd, xPos, yPos);
            Show();
            // If the rect or monitor cannot be read, the box is hidden and false returned with a
            // message.
            if (!UpdateCurrentRectAndMonitor())
            {
                Stop();
                errorMessage = "UpdateCurrentRectAndMonitor() failed";
                return false;
            }
            // The sizes used for input mapping are then replaced by the real pixel size from the
            // window rect.
            lastXSize = currentShrinkBoxRect.Right - currentShrinkBoxRect.Left;
            lastYSize = currentShrinkBoxRect.Bottom - currentShrinkBoxRect.Top;

            // A failed thumbnail setup also hides the box.
            if (!ReRegisterDwmPreview(out errorMessage))
            {
                Stop();
                return false;
            }
            return true;
        }

        public void Stop()
        {
            // Hides the box but keeps its handle, hook and thumbnail; the hover preview is hidden
            // only while the box is visible.
            if (IsVisible)
            {
                HoverPreviewItem.Instance.Hide();
            }

            Hide();
        }

        /// <summary>
        /// Declared with new, so only calls through a ShrinkBoxItem reference run this cleanup; a
        /// call through a Window reference goes straight to Window.Close.
        /// </summary>
        public new void Close()
        {
            if (phThumbnailId != IntPtr.Zero)
            {
                Win32Native.DwmUnregisterThumbnail(phThumbnailId);
                phThumbnailId = IntPtr.Zero;
            }
            if (Hwnd != IntPtr.Zero)
            {
                var source = HwndSource.FromHwnd(Hwnd);
                source?.RemoveHook(WndProcHook);
            }
            HoverPreviewItem.Instance.Hide();
            contextMenu?.Close();
            base.Close();
        }

        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Return false if it's impossible to render the corresponding preview
        /// </summary>
        /// <returns></returns>
        private bool ReRegisterDwmPreview(out string errorMessage)
        {
            errorMessage = null;

            // Any earlier thumbnail is released first, so one box holds one registration; the box
            // is the destination and the original window the source, and a non-zero HRESULT stops
            // here.
            if (phThumbnailId != IntPtr.Zero)
                Win32Native.DwmUnregisterThumbnail(phThumbnailId);
            int dwmStatus = Win32Native.DwmRegisterThumbnail(Hwnd, ShrinkManager.WindowItem.Hwnd, out phThumbnailId);
            if (dwmStatus != 0)
            {
                errorMessage = "DwmRegisterThumbnail failed with error " + dwmStatus;
                return false;
            }

            if (!DwmResizeThumbnail())
            {
                errorMessage = "DwmUpdateThumbnailProperties failed with error " + dwmStatus;
                return false;
            }
            return true;
        }

        private bool DwmResizeThumbnail()
        {
            // Points the thumbnail at the box's current size in physical pixels starting at (1,1),
            // fully opaque and including the source's non-client area; true when DWM accepts the
            // properties.
            var props = new Win32Native.DWM_THUMBNAIL_PROPERTIES
            {
                dwFlags = Win32Native.DWM_TNP_RECTDESTINATION | Win32Native.DWM_TNP_VISIBLE | Win32Native.DWM_TNP_OPACITY | Win32Native.DWM_TNP_SOURCECLIENTAREAONLY,
                rcDestination = new Win32Native.RECT((int)1, (int)1, (int)WpfHelpers.DpiXConvertToReal(Width - 1), (int)WpfHelpers.DpiYConvertToReal(Height-1)),
                opacity = 255,
                fVisible = true,
                fSourceClientAreaOnly = false
            };
            int dwmStatus = Win32Native.DwmUpdateThumbnailProperties(phThumbnailId, ref props);
            return dwmStatus == 0;
        }

        private bool UpdateCurrentRectAndMonitor()
        {
            // Stores the box's window rect, picks the monitor nearest to it and reads that
            // monitor's info; false when any of the three steps fails.
            if (!Win32Native.GetWindowRect(Hwnd, ref currentShrinkBoxRect))
            {
                return false;
            }
            CurrentMonitorHandle = Win32Native.MonitorFromRect(ref currentShrinkBoxRect, Win32Native.MonitorOptions.MONITOR_DEFAULTTONEAREST);
            return CurrentMonitorHandle != IntPtr.Zero && Win32Native.GetMonitorInfo(CurrentMonitorHandle, currentMonitorInfoEx);
        }

        #region Events
        /// <summary>
        /// Update preview image on resize window
        /// </summary>
        private void ShrinkBoxRender_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DwmResizeThumbnail();
        }

        private void ShrinkBoxRender_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the box counts as a position change in progress, whether or not a hover
            // preview follows.
            ShrinkManager.OnPosChanging();
            if (!Values.Features.Shrink.ShowPreviewOnMouseHover)
            {
                return;
            }

            // A hover preview is shown when either side of the box is at most
            // MaximumSizeForHoverPreview.
            if (Width <= Values.Features.Shrink.MaximumSizeForHoverPreview
                || Height <= Values.Features.Shrink.MaximumSizeForHoverPreview)
            {
                HoverPreviewItem.Instance.Show(this, Values.Features.Shrink.ShrinkHoverPreviewSize);
            }
        }

        private void ShrinkBoxRender_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the box ends the position change; the preview is hidden only when the hover
            // feature is on.
            ShrinkManager.OnPosChangeFinished();

            if (!Values.Features.Shrink.ShowPreviewOnMouseHover)
            {
                return;
            }
            HoverPreviewItem.Instance.Hide();
        }

        private void ShrinkBoxItem_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In interact mode right clicks belong to the original window, so no menu is shown.
            if (ShrinkManager.IsMouseInteract)
            {
                return;
            }

            if (contextMenu == null)
            {
                contextMenu = new ShrinkBoxContextMenu(ShrinkManager);
            }

            contextMenu.Show();
        }

        private void ShrinkBoxItem_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Left button down and up bracket a position change for the manager.
            ShrinkManager.OnPosChangeFinished();
        }

        private void ShrinkBoxItem_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShrinkManager.OnPosChanging();
        }

        #endregion

        #endregion


    }

}
