/*
 * Holds the application-wide options of the Settings tree: startup, elevation flags, interface
 * language and update-check preferences. Every option setter hands the new value and a reference
 * to its private backing field to the SetValue inherited from SettingsSection, so the fields
 * change only through that method, while getters read the fields directly. The field initializers
 * are the values a new section starts with.
 */
namespace WindowTop {
    public partial class Settings {
        public class GeneralType : SettingsSection {
            public bool StartWithWindows {
                get => startWithWindows;
                set => SetValue(value, ref startWithWindows);
            }

            public bool AskForStartWithWindows {
                get => askForStartWithWindows;
                set => SetValue(value, ref askForStartWithWindows);
            }
            public bool AskForRunAsAdmin {
                get => askForRunAsAdmin;
                set => SetValue(value, ref askForRunAsAdmin);
            }
            public bool IsRunAsAdmin {
                get => isRunAsAdmin;
                set => SetValue(value, ref isRunAsAdmin);
            }
            public LanguageType Language {
                get => language;
                set => SetValue(value, ref language);
            }
            /// <summary>
            /// Updates is a plain auto-property, so replacing the whole UpdatesType object does not
            /// pass through SetValue; only its own properties do.
            /// </summary>
            public UpdatesType Updates { get; set; } = new UpdatesType();

            #region private field members

            private bool startWithWindows;
            private bool askForStartWithWindows = true;

            private bool askForRunAsAdmin = true;
            private bool isRunAsAdmin = true;

            private LanguageType language = LanguageType.Unknown;

            #endregion

            #region nested class

            public class UpdatesType : SettingsSection {
                public bool IncludeBetaVersions {
                    get => includeBetaVersions;
                    set => SetValue(value, ref includeBetaVersions);
                }
                public string LastUpdateCheckTime {
                    get => lastUpdateCheckTime;
                    set => SetValue(value, ref lastUpdateCheckTime);
                }
                /// <summary>
                /// The RSS feed of released versions that the update check reads.
                /// </summary>
                public string FeedUrl {
                    get => feedUrl;
                    set => SetValue(value, ref feedUrl);
                }

                #region private field members

                private bool includeBetaVersions;
                /// <summary>
                /// lastUpdateCheckTime is kept as a string and stays null until first assigned, so
                /// readers must handle null and whatever format the writing code chose.
                /// </summary>
                private string lastUpdateCheckTime;
                private string feedUrl = "http://updates.example/category/stable_versions_win10_2004/feed/";

                #endregion
            }

            /// <summary>
            /// Enum members are written to JSON as camelCase names, for example German as "german",
            /// and integers are also accepted on read, so renaming a member breaks existing files
            /// and reordering changes what stored numbers mean.
            /// </summary>
            public enum LanguageType {
                Unknown,
                English,
                Chinese,
                German
            }

            #endregion
        }
    }
}
