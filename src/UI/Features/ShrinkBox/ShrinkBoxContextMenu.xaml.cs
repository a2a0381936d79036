/*
 * Shows a small acrylic context menu at the mouse cursor with actions and toggles for one shrunk
 * window, all applied through the ShrinkManagerItem passed to the constructor. Show places the
 * window at the cursor, syncs the two checkboxes from the manager and opens the root submenu;
 * closing that submenu hides the window again, so one instance can be shown many times. Every
 * action first passes a full-version check. A static override keeps WPF menus opening to the right
 * even when the system menu-drop alignment says otherwise, and is re-applied whenever system
 * parameters change.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using NLog;
using WindowTop.Helpers;
using WindowTop.Logic;
using WindowTop.UI.Dialogs.Helpers;
using WindowTop.UI.Features.HoverPreview;
using SourceChord.FluentWPF;

namespace WindowTop.UI.Features.ShrinkBox
{
    /// <summary>
    ///     Interaction logic for ShrinkBoxContextMenu.xaml
    /// </summary>
    public partial class ShrinkBoxContextMenu : AcrylicWindow
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reflection handle to a private static field of SystemParameters; when the lookup finds
        /// nothing it stays null and the alignment is left alone.
        /// </summary>
        private static FieldInfo _menuDropAlignmentField;

        private ShrinkManagerItem managerItem;

        private IntPtr hWnd = IntPtr.Zero;

        public ShrinkBoxContextMenu(ShrinkManagerItem managerItem)
        {
            InitializeComponent();

            // Looked up again on each construction and kept statically, so all menu instances
            // share the latest result.
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            EnsureStandardPopupAlignment();
            // A static event holding a static handler, so it is taken off first and every menu
            // created leaves one subscription.
            SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            this.managerItem = managerItem;
        }

        private static void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs on every SystemParameters static property change and re-applies the override
            // after each of them.
            EnsureStandardPopupAlignment();
        }

        private static void EnsureStandardPopupAlignment()
        {
            // MenuDropAlignment true makes WPF open submenus toward the left of their anchor;
            // writing false into the backing field makes them open to the right. The public value
            // is read first, so the write happens only while it is currently true.
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                _menuDropAlignmentField.SetValue(null, false);
            }
        }

        public void Show()
        {
            // The cursor position comes in physical pixels while Left and Top are WPF units, so
            // each coordinate is converted before the window is placed at the cursor.
            Win32Native.GetCursorPos(out var point);
            Left = WpfHelpers.DpiXConvertToVirtual(point.X);
            Top = WpfHelpers.DpiYConvertToVirtual(point.Y);
            base.Show();

            // The handle exists only after the first base.Show, so it is read there and kept;
            // later calls reuse it, and the switcher removal runs once.
            if (hWnd == IntPtr.Zero)
            {
                var interop = new WindowInteropHelper(this);
                hWnd = interop.Handle;

                // We want this to not show up in the application switcher
                Win32Wrapper.RemoveWindowFromProgramSwitcher(hWnd);
            }

            // The checkboxes are refreshed from the manager on each Show, because the same
            // instance is reused and the settings may have changed in between.
            LivePreviewCheckbox.IsChecked = managerItem.IsLivePreviewMode;
            KeepScaleRatioCheckbox.IsChecked = managerItem.KeepResizeRatio;
            // Opening the root submenu is what makes the menu appear; its closing hides this
            // window through ShrinkContextMenu_OnSubmenuClosed.
            ShrinkContextMenu.IsSubmenuOpen = true;
        }

        /// <summary>
        /// The menu window goes away with its root submenu; the nested ones are skipped.
        /// </summary>
        private void ShrinkContextMenu_OnSubmenuClosed(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == ShrinkContextMenu)
                Hide();
        }

        private static bool ShouldContinue()
        {
            // Each action handler goes through this gate: outside the full version the
            // not-activated dialog is shown and the action is skipped.
            if (!ActivationManager.IsFullVersion)
            {
                YesNoDialog.ShowNotActivatedYesNoDialog();
                return false;
            }
            return true;
        }

        private void OnCloseWindowClick(object sender, RoutedEventArgs e)
        {
            if (ShouldContinue())
            {
                HoverPreviewItem.Instance.Hide();
                managerItem.CloseWindow();
            }
        }

        private void OnMinimizeTaskBarClick(object sender, RoutedEventArgs e)
        {
            if (ShouldContinue())
            {
                HoverPreviewItem.Instance.Hide();
                log.Info("Minimize window event");
                managerItem.Stop(true, true);
            }
        }

        private void OnMinimizeOtherTaskBarClick(object sender, RoutedEventArgs e)
        {
            if (ShouldContinue())
            {
                // Unlike the other actions, this one leaves the hover preview as it is.
                managerItem.MinimizeOtherWindows();
            }
        }

        private void OnEnableLivePreviewClick(object sender, RoutedEventArgs e)
        {
            if (ShouldContinue())
            {
                HoverPreviewItem.Instance.Hide();
                // The current checkbox state decides the direction: checked disables the mode,
                // unchecked enables it, and the checkbox is then set to the new state by hand.
                if (LivePreviewCheckbox.IsChecked)
                {
                    managerItem.DisableLivePreview();
                    LivePreviewCheckbox.IsChecked = false;
                }
                else
                {
                    managerItem.EnableLivePreview();
                    LivePreviewCheckbox.IsChecked = true;
                }
            }
        }

        private void OnKeepScaleRatioClick(object sender, RoutedEventArgs e)
        {
            if (ShouldContinue())
            {
                HoverPreviewItem.Instance.Hide();
                log.Info("Keep scale ratio event");
                if (KeepScaleRatioCheckbox.IsChecked)
                {
                    managerItem.DisableKeepScaleRatio();
                    KeepScaleRatioCheckbox.IsChecked = false;
                }
                else
                {
                    managerItem.EnableKeepScaleRatio();
                    KeepScaleRatioCheckbox.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Ensure acrylic blur is kept on mouse moves
        /// </summary>
        private void ShrinkMenuContainer_OnMouseMove(object sender, MouseEventArgs e)
        {
            Win32Native.WindowCompositionAttribute attribute = Win32Native.WindowCompositionAttribute.WCA_ACCENT_POLICY;
            Win32Native.SetWindowCompositionAttribute(hWnd, ref attribute);
        }
    }
}
