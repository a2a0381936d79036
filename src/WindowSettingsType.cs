/*
 * Describes per-window overrides, one entry per process name, kept in Settings.WindowsSettings.
 * Each entry holds a toolbar arrow position and a set of feature sections whose types derive from
 * the global FeaturesType sections. They carry the same properties and starting values as the
 * global sections, and four of them add an Enable flag that starts false.
 */
namespace WindowTop {
    public partial class Settings {
        public class WindowSettingsType {
            public string ProcessName { get; set; }

            public ToolBarType ToolBar { get; set; } = new ToolBarType();

            public WindowItemSettingsType FeaturesSettings { get; set; } = new WindowItemSettingsType();

            /// <summary>
            /// System.Text.Json uses this parameterless constructor when reading entries back, so
            /// ProcessName stays null unless the JSON supplies it.
            /// </summary>
            public WindowSettingsType() {
            }

            public WindowSettingsType(string processName) {
                ProcessName = processName;
            }


            /// <summary>
            /// Inside WindowSettingsType this nested ToolBarType hides the outer
            /// Settings.ToolBarType, so the ToolBar property above uses this type.
            /// </summary>
            public class ToolBarType : SettingsSection {
                public double ArrowXPos {
                    get => arrowXPos;
                    set => SetValue(value, ref arrowXPos);
                }
                /// <summary>
                /// arrowXPos starts at 0 and haveArrowXPos at false, so a value of 0 alone does not
                /// show whether a position was ever stored.
                /// </summary>
                public bool HaveArrowXPos {
                    get => haveArrowXPos;
                    set => SetValue(value, ref haveArrowXPos);
                }

                #region private field members

                private double arrowXPos;
                private bool haveArrowXPos;

                #endregion
            }

            public class WindowItemSettingsType {
                public SetTopTypeWinItem SetTop { get; set; } = new SetTopTypeWinItem();
                public DarkModeTypeWinItem DarkMode { get; set; } = new DarkModeTypeWinItem();
                public ShrinkTypeWinItem ShrinkMode { get; set; } = new ShrinkTypeWinItem();
                public OpacityTypeWinItem Opacity { get; set; } = new OpacityTypeWinItem();
                public GlassModeTypeWinItem GlassMode { get; set; } = new GlassModeTypeWinItem();
                public class SetTopTypeWinItem : Settings.FeaturesType.SetTopType {
                    public bool Enable {
                        get => enable;
                        set => SetValue(value, ref enable);
                    }

                    #region private field members

                    private bool enable;

                    #endregion
                }
                public class DarkModeTypeWinItem : Settings.FeaturesType.DarkModeType {
                    public bool Enable {
                        get => enable;
                        set => SetValue(value, ref enable);
                    }

                    #region private field members

                    private bool enable;

                    #endregion
                }
                /// <summary>
                /// Adds no members and has no Enable flag, unlike the other four per-window
                /// sections, so it carries only the ShrinkType properties.
                /// </summary>
                public class ShrinkTypeWinItem : Settings.FeaturesType.ShrinkType {

                }
                public class OpacityTypeWinItem : Settings.FeaturesType.OpacityModeType {
                    public bool Enable {
                        get => enable;
                        set => SetValue(value, ref enable);
                    }

                    #region private field members

                    private bool enable;

                    #endregion
                }
                public class GlassModeTypeWinItem : Settings.FeaturesType.GlassModeType {
                    public bool Enable {
                        get => enable;
                        set => SetValue(value, ref enable);
                    }

                    #region private field members

                    private bool enable;

                    #endregion
                }
            }
        }
    }
}
