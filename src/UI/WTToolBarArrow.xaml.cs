/*
 * Runs the small always-on-top arrow window that sits on the top edge of a tracked window and can
 * be dragged along it. The constructor creates the native window hidden and measures it;
 * SyncPosition places it from WindowItem's position and the stored arrow offset. A native hook
 * turns left-button down, move and up into a drag. On down it records where in the arrow the
 * cursor grabbed; on move the arrow follows the cursor within the window's horizontal span. On up
 * the final spot becomes an offset saved in the window's settings. The Is* properties expose
 * hover, context-menu and drag state.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using NLog;
using WindowTop.Helpers;
using WindowTop.Logic;
using Size = System.Windows.Size;

namespace WindowTop.UI
{
    public partial class WTToolBarArrow
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cursor position inside the arrow at button down, in client pixels; subtracting it from
        /// the screen cursor keeps the grab point under the cursor while dragging.
        /// </summary>
        private Win32Native.POINT xyMouseClientPos;

        /// <summary>
        /// Offset used when the window has no saved arrow position. For Center it is a fraction of
        /// the window width; for Left and Right it is a distance in pixels from that edge.
        /// </summary>
        private double xPosOffsetDefault;

        private enum PlacementOption
        {
            Center,
            Left,
            Right
        } 

        public WindowItem WindowItem { get; set; }
        private PlacementOption placementOption;

        public double XSize { get; }
        public double YSize { get; }

        public double XPos { get; private set; }
        public double YPos { get; private set; }

        public bool IsShown { get; private set; }
        public IntPtr Hwnd { get; }

        public bool IsMouseHover { get; private set; }
        public bool IsContextMenuOpen { get; private set; }
        public bool IsDragging { get; private set; }

        public WTToolBarArrow()
        {
            InitializeComponent();

            // The XAML size is saved and the window shrunk to zero before Show, so the native
            // handle is created while the window has no size. The window is then hidden and its
            // size restored.
            XSize = Width;
            YSize = Height;
            
            Width = 0;
            Height = 0;
            
            Show();
            
            Hwnd = new WindowInteropHelper(this).Handle;

            // Remove from alt-tab etc
            Win32Wrapper.RemoveWindowFromProgramSwitcher(Hwnd);

            // Add event listeners
            HwndSource hWndSource = HwndSource.FromHwnd(Hwnd);
            hWndSource?.AddHook(WndProc);
    
            // Hide initially to avoid flashing
            Win32Native.ShowWindow(Hwnd, Win32Native.SW_HIDE);
            
            Width = XSize;
            Height = YSize;
            
            Win32Native.RECT winRect = new Win32Native.RECT();

            // Where DWM reports the rectangle, the measured size replaces the XAML size; Right and
            // Bottom lie just past the edges. Example: Left 100 and Right 136 give an XSize of 36.
            bool success = Win32Wrapper.DwmGetWindowRect(Hwnd, ref winRect);
            if (success) {
                XSize = winRect.Right - winRect.Left;
                YSize = winRect.Bottom - winRect.Top;
            }

            switch (placementOption)
            {
                case PlacementOption.Center:
                    xPosOffsetDefault = 0.5;
                    break;
                case PlacementOption.Left:
                    xPosOffsetDefault = 0;
                    break;
                case PlacementOption.Right:
                    xPosOffsetDefault = 0;
                    break;
            }
        }
        
        /// <summary>
        /// Only the left-button down, left-button up and mouse-move messages are acted on. handled
        /// is never set and Zero is returned, so every message still reaches WPF's normal
        /// processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
            ref bool handled)
        {
            switch (msg) {
                // WM_LBUTTONDOWN
                case 0x0201:
                    OnMouseDown();
                    break;
                
                // WM_LBUTTONUP
                case 0x0202:
                    OnMouseUp();
                    break;
                
                // WM_MOUSEMOVE
                case 0x0200:
                    OnMouseMove();
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Shows the window without activating it and re-asserts topmost, so the window being
        /// decorated keeps focus.
        /// </summary>
        public void ShowArrow()
        {
            Win32Native.ShowWindow(Hwnd, Win32Native.SW_SHOWNOACTIVATE);
            
            Win32Native.SetWindowPos(Hwnd, new IntPtr(Win32Native.HWND_TOPMOST), 
                0, 0, 0, 0, 
                Win32Native.SWP_FLAGS.SWP_NOMOVE | Win32Native.SWP_FLAGS.SWP_NOSIZE | Win32Native.SWP_FLAGS.SWP_NOACTIVATE);

            IsShown = true;
        }

        /// <summary>
        /// Hover and context-menu flags are cleared along with the window, so they don't stay set
        /// while it is hidden.
        /// </summary>
        public void HideArrow()
        {
            Win32Native.ShowWindow(Hwnd, Win32Native.SW_HIDE);

            IsShown = false;
            IsMouseHover = false;
            IsContextMenuOpen = false;
        }

        /// <summary>
        /// Does nothing without a WindowItem. Center example: window at X 100, width 800, offset
        /// 0.5, arrow 36 wide gives XPos 100 + 400 - 18 = 482, and YPos is two pixels below the
        /// window's top.
        /// </summary>
        public void SyncPosition()
        {
            if (WindowItem == null)
                return;

            YPos = WindowItem.Y + 2;
            double xPosOffset = WindowItem.WindowSettings != null && WindowItem.WindowSettings.ToolBar.HaveArrowXPos ? WindowItem.WindowSettings.ToolBar.ArrowXPos : xPosOffsetDefault;

            switch (placementOption)
            {
                case PlacementOption.Center:
                    XPos = WindowItem.X + WindowItem.XSize * xPosOffset - XSize / 2;
                    break;
                case PlacementOption.Left:
                    XPos = WindowItem.X + xPosOffset;
                    break;
                case PlacementOption.Right:
                    XPos = WindowItem.X + WindowItem.XSize - XSize - xPosOffset;
                    break;
            }

            // The two clamps keep the arrow inside the window's horizontal span; if the arrow is
            // wider than the window, the second clamp wins and the arrow starts left of the
            // window.
            if (XPos < WindowItem.X)
                XPos = WindowItem.X;

            if (XPos + XSize > WindowItem.X + WindowItem.XSize)
                XPos = WindowItem.X + WindowItem.XSize - XSize;

            Win32Native.SetWindowPos(Hwnd, new IntPtr(Win32Native.HWND_TOPMOST), (int)XPos, (int)YPos, 0, 0, Win32Native.SWP_FLAGS.SWP_NOSIZE | Win32Native.SWP_FLAGS.SWP_NOACTIVATE);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseHover = true;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseHover = false;
        }

        private void OnMouseDown()
        {
            // WindowManager.MousePos is taken as a screen point and converted into this window's
            // client coordinates.
            xyMouseClientPos.X = WindowManager.MousePos.X;
            xyMouseClientPos.Y = WindowManager.MousePos.Y;

            Win32Native.ScreenToClient(Hwnd, ref xyMouseClientPos);

            IsDragging = true;
        }
        
        /// <summary>
        /// Reverses SyncPosition's formula for the current placement. Center trace: window X 100,
        /// width 800, arrow 36, grab offset 10, cursor at 520: (520 - 100 - 10 + 18) / 800 = 0.535.
        /// SyncPosition turns that back into 100 + 428 - 18 = 510, the arrow's left edge under the
        /// cursor.
        /// </summary>
        private void OnMouseUp()
        {
            switch (placementOption)
            {
                case PlacementOption.Center:
                    WindowItem.WindowSettings.ToolBar.ArrowXPos = (WindowManager.MousePos.X - WindowItem.X - xyMouseClientPos.X + XSize / 2) / WindowItem.XSize;
                    break;
                case PlacementOption.Left:
                    WindowItem.WindowSettings.ToolBar.ArrowXPos = WindowManager.MousePos.X - WindowItem.X - xyMouseClientPos.X;
                    break;
                case PlacementOption.Right:
                    WindowItem.WindowSettings.ToolBar.ArrowXPos = WindowItem.X + WindowItem.XSize - WindowManager.MousePos.X + xyMouseClientPos.X;
                    break;
            }

            // Marking the offset present makes SyncPosition use it instead of the default from now
            // on.
            WindowItem.WindowSettings.ToolBar.HaveArrowXPos = true;
            WindowItem.SaveSettings();

            IsDragging = false;
        }

        private void OnMouseMove()
        {
            if (!IsDragging)
                return;

            // Uses the same clamping as SyncPosition. YPos is kept from the last sync, so dragging
            // moves the arrow only horizontally.
            XPos = WindowManager.MousePos.X - xyMouseClientPos.X;

            if (XPos < WindowItem.X)
                XPos = WindowItem.X;

            if (XPos + XSize > WindowItem.X + WindowItem.XSize)
                XPos = WindowItem.X + WindowItem.XSize - XSize;

            Win32Wrapper.WinMove(Hwnd, (int)XPos, (int)YPos);
        }
        
        private void AcrylicContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            log.Info("Context menu opening");
            // Only show remove window config item when the window item has config
            RemoveWindowConfigItem.Visibility = WindowItem.HaveSpecificSettings && ActivationManager.IsFullVersion ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Cleared again by the closing handler or by HideArrow.
            IsContextMenuOpen = true;
        }
        
        private void AcrylicContextMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            log.Info("Context menu closing");
            IsContextMenuOpen = false;
        }

        private void SaveWindowConfiguration_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Save windowItem configuration event");
            WindowItem.SaveWindowConfig();
        }
        
        private void RemoveWindowConfiguration_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Remove windowItem configuration event");
            WindowItem.DeleteWindowConfig();
        }
    }
}
