using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WindowTop.Helpers;
using WindowTop.Logic;
using WindowTop.UI.Features.AutoMove;
using WindowTop.UI.Features.HighlighterBox;
using WindowTop.UI.Features.HoverPreview;
using static WindowTop.Helpers.Win32Native;
using static WindowTop.Settings;

namespace WindowTop.UI.Features.Anchor
{
    /// <summary>
    /// Interaction logic for AnchorItem.xaml
    /// </summary>
    public partial class AnchorItem : Window, IAutoMoveableWindow, IHoverPreviewItem
    {
        #region IAutoMoveableWindow Members

        public IntPtr NativeHwnd { get; private set; }
        public WindowItem WindowItem { get; }
        public Window WpfWindow { get { return this; } }

        public int OriginalWindowXSize { get { return WindowItem.XSize; } }
        public int OriginalWindowYSize { get { return WindowItem.YSize; } }

        /// <summary>
        /// Anchors use the small 5-pixel gap between the cursor and the preview.
        /// </summary>
        public bool PreviewWithBigOffset { get { return false; } }
        
        public IntPtr CurrentMonitorHandle { get; private set; }
        public Win32Native.MONITORINFOEX CurrentMonitorInfoEx { get { return currentMonitorInfoEx; } }
        
        public IntPtr TargetMonitorHandle { get { return WindowItem.Monitor; } }
        public Win32Native.MONITORINFOEX TargetMonitorInfoEx { get { return WindowItem.MonitorInfoEx; } }

        public PreferredLocation PreferredLocation { get { return Values.Features.Anchor.PreferredLocation; } }
        public int Priority { get { return 0; } }

        /// <summary>
        /// Cached value. Only button-up and the Update methods change it.
        /// </summary>
        public Win32Native.RECT CurrentRect { get { return lastRect; } }

        public bool IsShown { get; private set; } = false;
        public AutoMovableWinsManager.WpfWindowScreenElement ScreenElement { get; set; } = null;
        public double CurrentOpacity { get; private set; } = 1.0;

        #endregion

        #region Fields and Properties
        
        private Win32Native.RECT lastRect;
        
        /// <summary>
        /// A simple Stopwatch that measures the time passed since the
        /// left mouse button was pressed on the anchor item
        /// </summary>
        private readonly Stopwatch lastClickTime = new Stopwatch();

        /// <summary>
        /// The information of the monitor the anchor item is currently on
        /// </summary>
        private Win32Native.MONITORINFOEX currentMonitorInfoEx = new Win32Native.MONITORINFOEX();
        
        #endregion
        
        public AnchorItem()
        {
            InitializeComponent();
            
            // The handle is needed now so the hook and the switcher removal apply before the first
            // Show.
            NativeHwnd = new WindowInteropHelper(this).EnsureHandle();
            HwndSource.FromHwnd(NativeHwnd)?.AddHook(WndProcHook);
            Win32Wrapper.RemoveWindowFromProgramSwitcher(NativeHwnd);

            // Sets CurrentMonitorHandle, which preview placement compares against.
            UpdateCurrentRectAndMonitor();
        }

        /// <summary>
        /// Separates a click from a drag. A release at the pressed position within 500 ms picks the
        /// window. A release elsewhere makes that spot the anchor's new home. Messages are never
        /// marked handled, so WPF still sees them.
        /// </summary>
        IntPtr WndProcHook(System.IntPtr hwnd, int msg, System.IntPtr wparam, System.IntPtr lparam, ref bool handled)
        {
            switch (msg)
            {
                case (int)WindowsMessages.WM_LBUTTONDOWN:

                    if (ScreenElement != null)
                    {
                        // Stops automatic moving while the button is held; button-up turns it back
                        // on in both cases.
                        ScreenElement.AutoMove = false;
                    }

                    if (HoverPreviewItem.Instance.IsVisible)
                    {
                        // Keeps an open preview above the anchor, which the click may raise.
                        HoverPreviewItem.Instance.MoveToTop();
                    }
                    
                    // Takes the position at the press; button-up compares against it.
                    UpdateCurrentRectAndMonitor();
                    
                    lastClickTime.Restart();
                    
                    break;
                case (int)WindowsMessages.WM_LBUTTONUP:
                    
                    Win32Native.RECT rect = new RECT();
                    Win32Native.GetWindowRect(NativeHwnd, ref rect);

                    // Only Left and Top are compared; a move takes the whole rect and the monitor
                    // again, as the anchor may have crossed screens.
                    if (rect.Left == lastRect.Left && rect.Top == lastRect.Top)
                    {
                        if (lastClickTime.Elapsed.TotalMilliseconds <= 500.0)
                        {
                            OnPickWindowEvent();
                        }
                    }
                    else
                    {
                        UpdateCurrentRectAndMonitor();

                        if (ScreenElement != null)
                        {
                            ScreenElement.X = lastRect.Left;
                            ScreenElement.Y = lastRect.Top;
                            // Start coordinates are set too, so the dragged spot becomes the base
                            // for later automatic moves.
                            ScreenElement.StartX = lastRect.Left;
                            ScreenElement.StartY = lastRect.Top;
                        }
                    }

                    if (ScreenElement != null)
                    {
                        ScreenElement.AutoMove = true;
                    }
                    
                    lastClickTime.Stop();
                    break;
                case (int)WindowsMessages.WM_MOUSEMOVE:
                    // An exact match, so a drag starts only when the left button alone is held,
                    // with no Ctrl or Shift bits.
                    if (wparam.ToInt64() == 1) // MK_LBUTTON (the left mouse button is down)
                    {
                        try
                        {
                            // WPF throws InvalidOperationException when the left button is no
                            // longer pressed. That can happen if it was released before this call.
                            DragMove();
                        }
                        catch (InvalidOperationException) { }
                    }

                    break;
            }

            return IntPtr.Zero;
        }
        
        /// <summary>
        /// WindowItem is set only here. The members that read it need this constructor, not the
        /// parameterless one.
        /// </summary>
        public AnchorItem(WindowItem windowItem) : this()
        {
            WindowItem = windowItem;
            LoadUiConfiguration();
        }

        /// <summary>
        /// IsShown tracks only calls made through an AnchorItem reference; Window.Show called
        /// through the base class skips it.
        /// </summary>
        public new void Show()
        {
            IsShown = true;
            base.Show();
        }

        public new void Hide()
        {
            IsShown = false;
            base.Hide();
        }

        public void UpdateCurrentRect()
        {
            Win32Native.GetWindowRect(NativeHwnd, ref lastRect);
        }

        public void UpdateCurrentRectAndMonitor()
        {
            UpdateCurrentRect();
            
            CurrentMonitorHandle = Win32Native.MonitorFromRect(ref lastRect, Win32Native.MonitorOptions.MONITOR_DEFAULTTONEAREST);
            Win32Native.GetMonitorInfo(CurrentMonitorHandle, currentMonitorInfoEx);
        }

        public void LoadUiConfiguration()
        {
            AnchorIconElement.Height = AnchorIconElement.Width = Values.Features.Anchor.IconSize;

            // if the user didn't specify a custom maximum window size then just use the window icon size instead
            if (Values.Features.Anchor.MaxHighest <= AnchorIconElement.Height)
            {
                MaxHeight = AnchorIconElement.Height;
            }
            else
            {
                MaxHeight = Values.Features.Anchor.MaxHighest;
            }
            
            AnchorTextElement.MaxWidth = Values.Features.Anchor.MaxWidth;
            AnchorTextElement.FontSize = Values.Features.Anchor.TextFontSize;
        }

        public void UpdateText()
        {
            string text = WindowItem.GetTitle();
            
            AnchorTextElement.Text = text;
            AnchorTextElement.ToolTip = text;
        }

        /// <summary>
        /// Event handler for window actions with the anchor icon 
        /// </summary>
        private void OnPickWindowEvent()
        {
            // restore the normal opacity of the anchor item
            Opacity = CurrentOpacity;
            
            // Restoring the window runs off the UI thread.
            WpfHelpers.EnsureRunNotInUiThread(() =>
            {
                WindowItem.OnWindowPickedFromAnchor();
            }, true);
        }
        
        
        /// <summary>
        /// Ensures that the current window position is the same as the given parameters
        /// </summary>
        /// <param name="xPos">The new x-cord value</param>
        /// <param name="yPos">the new y-cord value</param>
        public void EnsurePosition(int xPos, int yPos)
        {
            // Compares with the cached rect; after a move, the monitor is refreshed because the
            // anchor may have crossed screens.
            if (xPos == lastRect.Left && yPos == lastRect.Top)
            {
                return;
            }

            Win32Wrapper.WinMove(NativeHwnd, xPos, yPos);
            UpdateCurrentRectAndMonitor();
        }

        /// <summary>
        /// Ensures that the current window opacity is the same as the given level
        /// </summary>
        /// <param name="opacityLevel">The new opacity level</param>
        public void EnsureOpacity(double opacityLevel)
        {
            // Exact comparison. CurrentOpacity changes only after the dispatcher call returns, and
            // mouse-leave restores this value.
            if (opacityLevel == CurrentOpacity)
            {
                return;
            }
            
            Application.Current.Dispatcher.Invoke(() =>
            {
                return Opacity = opacityLevel;
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                
            CurrentOpacity = opacityLevel;
        }

        /// <summary>
        /// Event handler for mouse hovering over the Anchored icon
        /// </summary>
        private void AnchorItem_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Fully opaque while hovered; OnMouseLeave brings back CurrentOpacity.
            Opacity = 1;
            
            if (Values.Features.Anchor.ShowPreviewOnMouseHover)
            {
                // 520 is in WPF units; Show converts it to physical pixels.
                HoverPreviewItem.Instance.Show(this, 520);
            }
        }

        /// <summary>
        /// Event handler for the mouse leaving the Anchored icon
        /// </summary>
        private void AnchorItem_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Opacity = CurrentOpacity;
            HoverPreviewItem.Instance.Hide();
        }
    }
}
