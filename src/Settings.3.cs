/*
 * Stores the keyboard shortcuts for window actions as HotKey values in the HotKeys section of
 * Settings. Each setter passes the value and a reference to its backing field to the inherited
 * SetValue, and each getter returns the field. Four shortcuts come with Alt-based defaults, and
 * the rest start at HotKey's default value.
 */
using System.Text.Json;
using System.Windows.Input;
using WindowTop.DataUnits;

namespace WindowTop {
    public partial class Settings {
        /// <summary>
        /// Shortcuts are stored under their property names, and default System.Text.Json options
        /// ignore unknown JSON names, so renaming a property makes existing files lose that
        /// shortcut and fall back to the field initializer.
        /// </summary>
        public class HotKeysType : SettingsSection {
            public HotKey ActiveWinSetTop {
                get => activeWinSetTop;
                set => SetValue(value, ref activeWinSetTop);
            }
            public HotKey ActiveWinSetOpacity {
                get => activeWinSetOpacity;
                set => SetValue(value, ref activeWinSetOpacity);
            }
            public HotKey ActiveWinSetClickThrough {
                get => activeWinSetClickThrough;
                set => SetValue(value, ref activeWinSetClickThrough);
            }
            public HotKey AllTransWinsSetClickThrough {
                get => allTransWinsSetClickThrough;
                set => SetValue(value, ref allTransWinsSetClickThrough);
            }
            public HotKey ActiveWinShrink {
                get => activeWinShrink;
                set => SetValue(value, ref activeWinShrink);
            }
            public HotKey ActiveShrinkMouseInteract {
                get => activeShrinkMouseInteract;
                set => SetValue(value, ref activeShrinkMouseInteract);
            }
            public HotKey AllWinsShrink {
                get => allWinsShrink;
                set => SetValue(value, ref allWinsShrink);
            }
            public HotKey ActiveWinSetGlass {
                get => activeWinSetGlass;
                set => SetValue(value, ref activeWinSetGlass);
            }
            public HotKey ActiveWinSetDark {
                get => activeWinSetDark;
                set => SetValue(value, ref activeWinSetDark);
            }
            public HotKey AllWinsDisableClickThrough {
                get => allWinsDisableClickThrough;
                set => SetValue(value, ref allWinsDisableClickThrough);
            }
            public HotKey AllWinsDisableSetTop {
                get => allWinsDisableSetTop;
                set => SetValue(value, ref allWinsDisableSetTop);
            }
            public HotKey AllWinsDisableShrink {
                get => allWinsDisableShrink;
                set => SetValue(value, ref allWinsDisableShrink);
            }
            public HotKey AllWinsMinimizeShrinkWins {
                get => allWinsMinimizeShrinkWins;
                set => SetValue(value, ref allWinsMinimizeShrinkWins);
            }
            public HotKey AllWinsMinimize {
                get => allWinsMinimize;
                set => SetValue(value, ref allWinsMinimize);
            }
            public HotKey EnableDisableToolbar {
                get => enableDisableToolbar;
                set => SetValue(value, ref enableDisableToolbar);
            }

            #region private field members

            /// <summary>
            /// Each default pairs a WPF Key with ModifierKeys.Alt: Alt+Z for set-top, Alt+A for
            /// opacity, Alt+Q for shrink and Alt+D1 for shrink mouse interaction, where Key.D1 is
            /// the 1 key on the main row, not the numeric keypad.
            /// </summary>
            private HotKey activeWinSetTop = new HotKey(Key.Z, ModifierKeys.Alt);
            private HotKey activeWinSetOpacity = new HotKey(Key.A, ModifierKeys.Alt);
            private HotKey activeWinShrink = new HotKey(Key.Q, ModifierKeys.Alt);
            private HotKey activeShrinkMouseInteract = new HotKey(Key.D1, ModifierKeys.Alt);

            /// <summary>
            /// These fields have no initializer, so they start at HotKey's default value. Nothing
            /// here stops two actions from being given the same key combination.
            /// </summary>
            private HotKey activeWinSetClickThrough;
            private HotKey allTransWinsSetClickThrough;
            private HotKey allWinsShrink;
            private HotKey activeWinSetGlass;
            private HotKey activeWinSetDark;
            private HotKey allWinsDisableClickThrough;
            private HotKey allWinsDisableSetTop;
            private HotKey allWinsDisableShrink;
            private HotKey allWinsMinimizeShrinkWins;
            private HotKey allWinsMinimize;
            private HotKey enableDisableToolbar;

            #endregion
        }
    }
}
