/*
 * A settings page that turns the toolbar on or off and chooses which menu buttons it shows.
 * Changes are written to Settings.Values.ToolBar, and the live toolbar of
 * SettingsWindow.CurrentInstance is refreshed. The constructor copies the saved settings into the
 * switches before calling eventExecutor.SetLoaded, and every Toggled handler runs through
 * eventExecutor.Execute. After a change, the toolbar position is recomputed after a short delay
 * off the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ModernWpf.Controls;
using WindowTop.Helpers;
using WindowTop.Logic;
using ToolbarMenuButtons = WindowTop.Settings.ToolBarType.ToolbarMenuButtons;

namespace WindowTop.UI.Settings.Views
{
    public partial class ToolBarView
    {
        private readonly WpfEventExecutor eventExecutor = new WpfEventExecutor();

        public ToolBarView()
        {
            InitializeComponent();
            var toolBarSettings = WindowTop.Settings.Values.ToolBar;
            EnableToolbarCheckbox.IsOn = toolBarSettings.Enabled;
            SetTopCheckbox.IsOn = toolBarSettings.MenuButtons.Contains(ToolbarMenuButtons.SetTop);
            ShrinkCheckbox.IsOn = toolBarSettings.MenuButtons.Contains(ToolbarMenuButtons.Shrink);
            SetDarkCheckbox.IsOn = toolBarSettings.MenuButtons.Contains(ToolbarMenuButtons.SetDark);
            OpacityCheckbox.IsOn = toolBarSettings.MenuButtons.Contains(ToolbarMenuButtons.Opacity);
            GlassCheckbox.IsOn = toolBarSettings.MenuButtons.Contains(ToolbarMenuButtons.Glass);

            // In the free version the glass switch is locked, whatever its saved state.
            if (!ActivationManager.IsFullVersion) GlassCheckbox.IsEnabled = false;
            // When the toolbar is off, the whole button section starts disabled.
            if (!toolBarSettings.Enabled) ToolBarConfigSection.IsEnabled = false;

            eventExecutor.SetLoaded();
        }

        public Visibility ProVersionMarkerVisibility =>
            ActivationManager.IsFullVersion ? Visibility.Hidden : Visibility.Visible;

        private bool IsAllButtonsOff()
        {
            // Glass counts as on only while its switch is enabled, so in the free version a saved
            // glass setting does not satisfy the one-button rule.
            var glassOn = GlassCheckbox.IsOn && GlassCheckbox.IsEnabled;
            return !SetTopCheckbox.IsOn && !ShrinkCheckbox.IsOn && !SetDarkCheckbox.IsOn &&
                   !OpacityCheckbox.IsOn && !glassOn;
        }

        /// <summary>
        /// Waits 250 ms on a non-UI thread, then calls UpdateToolbarPosition on the UI thread.
        /// afterUpdate is invoked after that RunInUiThread call returns.
        /// </summary>
        private static void UpdateToolbarPositionSoon(Action afterUpdate = null)
        {
            WpfHelpers.EnsureRunNotInUiThread(() =>
            {
                Thread.Sleep(250);
                WpfHelpers.RunInUiThread(() => SettingsWindow.CurrentInstance.UpdateToolbarPosition(), true, 1000);
                afterUpdate?.Invoke();
            }, true);
        }

        private void EnableToolbarCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                var enabled = EnableToolbarCheckbox.IsOn;
                ToolBarConfigSection.IsEnabled = enabled;
                // Turning the toolbar off hides it and disables the menu right away, with no
                // position update.
                if (!enabled)
                {
                    SettingsWindow.CurrentInstance.WTToolBar?.Hide();
                    WindowManager.DisableToolbarMenu(true, true);
                    return;
                }

                SettingsWindow.CurrentInstance.WTToolBar?.Show();
                // The menu is enabled only after the delayed position update, so it starts from
                // the new toolbar position.
                UpdateToolbarPositionSoon(() => WindowManager.EnableToolbarMenu(true, true));
            });
        }

        private void OnToolbarButtonChange(ToggleSwitch toolbarSwitch, ToolbarMenuButtons toolbarButton)
        {
            // at least one toolbar button has to stay on
            if (IsAllButtonsOff())
            {
                // The check runs after the switch has already changed. For example, turning off
                // SetTop when it is the only button left switches it back on, and the settings
                // stay untouched.
                toolbarSwitch.IsOn = true;
                return;
            }

            if (toolbarSwitch.IsOn)
                WindowTop.Settings.Values.ToolBar.AddMenuButton(toolbarButton);
            else
                WindowTop.Settings.Values.ToolBar.RemoveMenuButton(toolbarButton);

            // The toolbar reloads its button set first, and then its position is recomputed.
            SettingsWindow.CurrentInstance.WTToolBar?.LoadSettings();
            UpdateToolbarPositionSoon();
        }

        private void SetTopCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() => OnToolbarButtonChange(SetTopCheckbox, ToolbarMenuButtons.SetTop));
        }

        private void ShrinkCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() => OnToolbarButtonChange(ShrinkCheckbox, ToolbarMenuButtons.Shrink));
        }

        private void SetDarkCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() => OnToolbarButtonChange(SetDarkCheckbox, ToolbarMenuButtons.SetDark));
        }

        private void OpacityCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() => OnToolbarButtonChange(OpacityCheckbox, ToolbarMenuButtons.Opacity));
        }

        private void GlassCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() => OnToolbarButtonChange(GlassCheckbox, ToolbarMenuButtons.Glass));
        }

        private void ProVersionLabel_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the license page of the settings window.
            SettingsWindow.CurrentInstance.SelectPageItem("LicenseView");
        }
    }
}
