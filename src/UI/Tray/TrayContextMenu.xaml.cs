/*
 * Drives the tray menu window. ShowAt places the window at a screen point, refreshes every
 * checkmark from the settings and opens the root submenu; closing that submenu hides the window
 * again, so one instance can be shown many times. The click handlers either forward to App,
 * WindowManager or the settings window, or change a setting and its checkmark together. The toggle
 * items treat the current checkmark as the old state and set the new one themselves. The window
 * handle captured on load is needed by the mouse-move handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using NLog;
using SourceChord.FluentWPF;
using WindowTop.Helpers;
using WindowTop.Logic;
using static WindowTop.Settings;
using WindowTop.UI.Dialogs.Helpers;

namespace WindowTop.UI.Tray
{
    public partial class TrayContextMenu
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Zero until the Loaded handler runs; the mouse-move handler passes it to
        /// SetWindowCompositionAttribute.
        /// </summary>
        private IntPtr hWnd;

        public TrayContextMenu()
        {
            InitializeComponent();
        }

        private void UncheckAllLanguages()
        {
            EnglishItem.IsChecked = GermanItem.IsChecked = ChineseItem.IsChecked = false;
        }

        /// <summary>
        /// x and y are screen pixel coordinates that go through the WpfHelpers DPI conversion
        /// before becoming Left and Top. Checkmarks are refreshed before Show, so settings changed
        /// elsewhere since the last opening appear correctly. If any step throws, the root submenu
        /// is set closed.
        /// </summary>
        public void ShowAt(int x, int y)
        {
            try
            {
                Left = WpfHelpers.DpiXConvertToVirtual(x);
                Top = WpfHelpers.DpiYConvertToVirtual(y);
            
                UpdateTrayFromSettings();

                Show();
                Activate();
                ProgramTryContextMenu.IsSubmenuOpen = true;
            }
            catch (Exception)
            {
                ProgramTryContextMenu.IsSubmenuOpen = false;
            }
        }

        /// <summary>
        /// Unchecking all languages first leaves exactly one language checked, or none if the
        /// setting holds a language that has no case here.
        /// </summary>
        private void UpdateTrayFromSettings()
        {
            // Only show activation prompts to the non-activated version
            NotActivatedItem.Visibility = ActivationManager.IsFullVersion ? Visibility.Collapsed : Visibility.Visible;
            
            StartWithWindowsItem.IsChecked = AppCommon.IsStartWithWindows();
            DisableToolBarMenuItem.IsChecked = !WindowTop.Settings.Values.ToolBar.Enabled;
            EnableAnchorsCheckbox.IsChecked = WindowTop.Settings.Values.Features.Anchor.Enabled;
            
            UncheckAllLanguages();
            switch (WindowTop.Settings.Values.General.Language)
            {
                case GeneralType.LanguageType.English:
                    EnglishItem.IsChecked = true;
                    break;
                case GeneralType.LanguageType.Chinese:
                    ChineseItem.IsChecked = true;
                    break;
                case GeneralType.LanguageType.German:
                    GermanItem.IsChecked = true;
                    break;
            }
        }

        private void TrayContextMenu_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handle exists only once the window has loaded, so it is read here rather than in
            // the constructor.
            hWnd = new WindowInteropHelper(this).Handle;
            
            // Remove from alt-tab etc
            Win32Wrapper.RemoveWindowFromProgramSwitcher(hWnd);
        }

        /// <summary>
        /// Reapplies the accent policy attribute to the menu window on every mouse move over the
        /// container, using the handle stored at load.
        /// </summary>
        private void ProgramTrayMenuContainer_OnMouseMove(object sender, MouseEventArgs e)
        {
            Win32Native.WindowCompositionAttribute accentPolicyEnum = Win32Native.WindowCompositionAttribute.WCA_ACCENT_POLICY;
            Win32Native.SetWindowCompositionAttribute(hWnd, ref accentPolicyEnum);
        }

        /// <summary>
        /// The menu window goes away with its root submenu, after a click or a click elsewhere;
        /// the nested submenus bubble the same event and are skipped.
        /// </summary>
        private void ProgramTryContextMenu_OnSubmenuClosed(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == ProgramTryContextMenu)
                Hide();
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            App.Instance.ExitProgram();
        }

        private void OnUnTopAllWindowsClick(object sender, RoutedEventArgs e)
        {
            WindowManager.UnTopAllWindows();
        }
        
        private void OnUnShrinkAllWindowsClick(object sender, RoutedEventArgs e)
        {
            WindowManager.UnShrinkAllWindows();
        }

        private void OnMinimizeAllWindowsClick(object sender, RoutedEventArgs e)
        {
            WindowManager.MinimizeAllWindows();
        }

        private void OnMinimizeAllShrunkWindowsClick(object sender, RoutedEventArgs e)
        {
            WindowManager.MinimizeAllShrunkWindows();
        }

        /// <summary>
        /// Each settings entry opens the settings window on a named view.
        /// </summary>
        private void BlackListWhiteListPrograms_OnClick(object sender, RoutedEventArgs e)
        {
            App.Instance.OpenSettingsWindow("ExclusionsView");
        }
        
        private void ConfigureHotKeys_OnClick(object sender, RoutedEventArgs e)
        {
            App.Instance.OpenSettingsWindow("HotKeysView");
        }
        
        private void AllSettings_OnClick(object sender, RoutedEventArgs e)
        {
            App.Instance.OpenSettingsWindow("GettingStartedView");
        }

        private void StartWithWindowsItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The current check is taken as the present state and its inverse is requested from
            // AppCommon. The checkmark changes only when that call reports success, so a failure
            // leaves the menu showing the real state.
            if (AppCommon.SetStartWithWindows(!StartWithWindowsItem.IsChecked))
                StartWithWindowsItem.IsChecked = !StartWithWindowsItem.IsChecked;
        }
        
        /// <summary>
        /// A checkmark here means the toolbar is disabled, so the current check equals the new
        /// Enabled value. Trace: toolbar disabled, item checked, click: Enabled becomes true,
        /// EnableToolbarMenu runs, and the last line unchecks the item.
        /// </summary>
        private void DisableToolBarMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            WindowTop.Settings.Values.ToolBar.Enabled = DisableToolBarMenuItem.IsChecked;
            
            if (DisableToolBarMenuItem.IsChecked)
                WindowManager.EnableToolbarMenu(true, true);
            else
                WindowManager.DisableToolbarMenu(true, true);

            DisableToolBarMenuItem.IsChecked = !DisableToolBarMenuItem.IsChecked;
        }

        /// <summary>
        /// Clicking the language that is already checked does nothing. Otherwise all items are
        /// cleared before SetLanguage, so only the chosen one ends up checked. The item is passed
        /// by ref, but only its IsChecked is changed.
        /// </summary>
        private void OnChangeLanguageClick(ref MenuItem languageItem, GeneralType.LanguageType languageType)
        {
            if (languageItem.IsChecked) return;

            UncheckAllLanguages();
            App.Instance.SetLanguage(languageType, true);
            languageItem.IsChecked = true;
        }
        
        private void EnglishItem_OnClick(object sender, RoutedEventArgs e)
        {
            OnChangeLanguageClick(ref EnglishItem, GeneralType.LanguageType.English);
        }
        
        private void ChineseItem_OnClick(object sender, RoutedEventArgs e)
        {
            OnChangeLanguageClick(ref ChineseItem, GeneralType.LanguageType.Chinese);
        }
        
        private void GermanItem_OnClick(object sender, RoutedEventArgs e)
        {
            OnChangeLanguageClick(ref GermanItem, GeneralType.LanguageType.German);
        }
        
        private void NotActivatedItem_OnClick(object sender, RoutedEventArgs e)
        {
            App.Instance.OpenSuggestProVerDialog(true);
        }
        
        private void EnableAnchorsCheckbox_OnClick(object sender, RoutedEventArgs e)
        {
            // isChecked is the requested state, the inverse of the current check.
            bool isChecked = !EnableAnchorsCheckbox.IsChecked; 
            

            // Enabling anchors without the full version shows the not-activated dialog and
            // returns, leaving both the checkmark and the setting unchanged. Disabling is allowed
            // in either version and also notifies WindowManager.
            if (isChecked && !ActivationManager.IsFullVersion)
            {
                YesNoDialog.ShowNotActivatedYesNoDialog();
                return;
            }
            EnableAnchorsCheckbox.IsChecked = isChecked;
            WindowTop.Settings.Values.Features.Anchor.Enabled = isChecked;
            if (isChecked == false)
            {
                WindowManager.OnAnchorFeatureDisabled();
            }
        }
    }
}
