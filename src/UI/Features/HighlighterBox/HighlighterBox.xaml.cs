using System;
using System.Windows;
using System.Windows.Interop;
using WindowTop.Helpers;
using static WindowTop.Helpers.Win32Native;
using Window = System.Windows.Window;

namespace WindowTop.UI.Features.HighlighterBox
{
    public partial class HighlighterBox : Window
    {
        public IntPtr Hwnd { get; private set; }

        public HighlighterBox()
        {
            InitializeComponent();
            // EnsureHandle creates the native window before it is shown, so the extended styles
            // can be set here.
            Hwnd = new WindowInteropHelper(this).EnsureHandle();

            // WS_EX_TOOLWINDOW - to prevent the window from showing in taskbar
            // WS_EX_TRANSPARENT - to let the mouse input pass through the window
            uint exStyle = Win32Wrapper.GetWindowExStyle(Hwnd);
            Win32Wrapper.SetWindowExStyle(Hwnd, exStyle|(uint)WindowStyles.WS_EX_TOOLWINDOW|(uint)WindowStyles.WS_EX_TRANSPARENT);
        }
    }
}
