/*
 * Holds activation data in the Activation section: two identifiers and a trial time as strings,
 * plus two dialog flags, each set through the inherited SetValue.
 */
using System.Text.Json;
using WindowTop.DataUnits;

namespace WindowTop {
    public partial class Settings {
        public class ActivationType : SettingsSection {
            public string ComputerId {
                get => computerId;
                set => SetValue(value, ref computerId);
            }
            public string LicenseKey {
                get => licenseKey;
                set => SetValue(value, ref licenseKey);
            }
            public string TrialRegisterTime {
                get => trialRegisterTime;
                set => SetValue(value, ref trialRegisterTime);
            }
            public bool ShowTrialExpiredDialog {
                get => showTrialExpiredDialog;
                set => SetValue(value, ref showTrialExpiredDialog);
            }
            public bool ShowSuggestProVerDialog {
                get => showSuggestProVerDialog;
                set => SetValue(value, ref showSuggestProVerDialog);
            }

            #region private field members

            /// <summary>
            /// The three strings have no initializer and stay null until assigned, and the trial
            /// time's format is whatever the writing code uses. Both dialog flags start true.
            /// </summary>
            private string computerId;
            private string licenseKey;
            private string trialRegisterTime;
            private bool showTrialExpiredDialog = true;
            private bool showSuggestProVerDialog = true;

            #endregion
        }
    }
}
