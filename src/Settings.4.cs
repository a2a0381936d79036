/*
 * Keeps the process-name exclusion list and decides from the list mode whether a process is
 * ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using WindowTop.Logic;

namespace WindowTop {
    public partial class Settings {
        public class ExclusionsType : SettingsSection {
            public ExclusionModeType ExclusionMode {
                get => exclusionMode;
                set => SetValue(value, ref exclusionMode);
            }
            public List<string> Items {
                get => items;
                set => SetValue(value, ref items);
            }

            /// <summary>
            /// Returns false when ActivationManager.IsFullVersion is false or processName is null.
            /// Otherwise it compares the name against items exactly and case-sensitively. BlackList
            /// ignores only listed names; WhiteList ignores every name not listed, so an empty
            /// whitelist ignores all processes.
            /// </summary>
            public bool ShouldBeIgnored(string processName) {
                if (!ActivationManager.IsFullVersion)
                    return false;
                if (processName == null)
                    return false;
                if (exclusionMode == ExclusionModeType.BlackList)
                    return items.Any((item) => item == processName);
                return !items.Any((item) => item == processName);
            }

            #region private field members

            private ExclusionModeType exclusionMode = ExclusionModeType.BlackList;
            private List<string> items = new List<string>();

            #endregion

            #region nested class

            public enum ExclusionModeType {
                WhiteList,
                BlackList
            }

            #endregion
        }
    }
}
