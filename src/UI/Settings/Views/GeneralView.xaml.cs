/*
 * Binds the general settings page to stored settings. The constructor loads the start-with-Windows
 * state, the run-as-admin flag and the chosen language into the controls, and each handler writes
 * a user change back through AppCommon, the shared General settings or App.Instance. Every handler
 * runs its work through the one WpfEventExecutor field, and the constructor calls SetLoaded on it
 * only after all initial control values are assigned. Settings are read through the static General
 * property, which resolves Values.General on each access.
 */
using System.Windows.Controls;
using ModernWpf.Controls;
using Unclassified.TxLib;
using WindowTop.Helpers;
using static WindowTop.Settings;
using ToggleSwitch = ModernWpf.Controls.ToggleSwitch;

namespace WindowTop.UI.Settings.Views
{
    public partial class GeneralView
    {
        static GeneralType General => Values.General;
        private readonly WpfEventExecutor eventExecutor = new WpfEventExecutor();
        
        public GeneralView()
        {
            this.InitializeComponent();
            StartWithWindowsCheckbox.IsOn = AppCommon.IsStartWithWindows();
            // When AppCommon reports an installed copy, the switch is forced on and disabled, so
            // the stored IsRunAsAdmin value is neither shown nor editable here.
            if (AppCommon.IsInstalled())
            {
                RunAsAdminCheckBox.IsOn = true;
                RunAsAdminCheckBox.IsEnabled = false;
            }
            else
            {
                RunAsAdminCheckBox.IsOn = General.IsRunAsAdmin;
            }

            switch (General.Language)
            {
                // Unknown shares the English branch, so a missing language choice shows English
                // selected; a value outside these four cases leaves no item selected, since the
                // switch has no default.
                case GeneralType.LanguageType.Unknown:
                case GeneralType.LanguageType.English:
                    EnglishBoxItem.IsSelected = true;
                    break;
                case GeneralType.LanguageType.Chinese:
                    ChineseBoxItem.IsSelected = true;
                    break;
                case GeneralType.LanguageType.German:
                    GermanBoxItem.IsSelected = true;
                    break;
            }
            
            eventExecutor.SetLoaded();
        }

        private void StartWithWindowsCheckbox_OnToggled(object sender, System.Windows.RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                // SetStartWithWindows reports success as a bool; on false the switch is set to the
                // opposite of its current state, which is the state it had before the user toggled
                // it.
                if (!AppCommon.SetStartWithWindows(StartWithWindowsCheckbox.IsOn))
                {
                    StartWithWindowsCheckbox.IsOn = !StartWithWindowsCheckbox.IsOn;
                }
            });
        }

        private void EnglishBoxItem_OnSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                App.Instance.SetLanguage(GeneralType.LanguageType.English, true);
            });
        }

        private void ChineseBoxItem_OnSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                App.Instance.SetLanguage(GeneralType.LanguageType.Chinese, true);
            });
        }

        private void GermanBoxItem_OnSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                App.Instance.SetLanguage(GeneralType.LanguageType.German, true);
            });
        }

        private void RunAsAdminCheckBox_OnToggled(object sender, System.Windows.RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                // Only the stored flag and AskForRunAsAdmin change here; the toast tells the user
                // a restart is needed before the choice takes effect.
                General.IsRunAsAdmin = RunAsAdminCheckBox.IsOn;
                General.AskForRunAsAdmin = false;
                App.Instance.ToastManager.ShowNotification(Tx.T("Please restart WindowTop in order for the changes to take effect"),
                    "WindowTop");
            });
        }
    }
}
