/*
 * Holds the toolbar options: the item limit, which menu buttons appear, the arrow position mode
 * and an enabled flag. AddMenuButton and RemoveMenuButton edit the button list in place, refresh
 * the live menu through WindowManager.ToolBarMenu when it is not null, and then call Save().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using WindowTop.Logic;

namespace WindowTop {
    public partial class Settings {

        public class ToolBarType : SettingsSection {
            public int MaxItems {
                get => maxItems;
                set => SetValue(value, ref maxItems);
            }
            public List<ToolbarMenuButtons> MenuButtons {
                get => menuButtons;
                set => SetValue(value, ref menuButtons);
            }
            /// <summary>
            /// A null list is first replaced by an empty one. A button already present returns
            /// before any refresh or save, so changes made only through these methods keep each
            /// button at most once. Editing the list in place does not pass through the MenuButtons
            /// setter.
            /// </summary>
            public void AddMenuButton(ToolbarMenuButtons button) {
                if (menuButtons == null)
                    menuButtons = new List<ToolbarMenuButtons>();
                if (menuButtons.Contains(button))
                    return;
                menuButtons.Add(button);
                WindowManager.ToolBarMenu?.LoadSettings();
                Save();
            }
            /// <summary>
            /// A button that is not in the list returns without a refresh or save; otherwise only
            /// its first occurrence is removed.
            /// </summary>
            public void RemoveMenuButton(ToolbarMenuButtons button) {
                if (menuButtons == null)
                    menuButtons = new List<ToolbarMenuButtons>();
                if (!menuButtons.Contains(button))
                    return;
                menuButtons.Remove(button);
                WindowManager.ToolBarMenu?.LoadSettings();
                Save();
            }
            public ToolbarArrowPosMode PosMode {
                get => posMode;
                set => SetValue(value, ref posMode);
            }
            public bool Enabled {
                get => enabled;
                set => SetValue(value, ref enabled);
            }

            #region private field members

            private int maxItems = 5;
            private List<ToolbarMenuButtons> menuButtons = new List<ToolbarMenuButtons>() {
                ToolbarMenuButtons.SetDark,
                ToolbarMenuButtons.Shrink,
                ToolbarMenuButtons.SetTop,
                ToolbarMenuButtons.Opacity
                };
            /// <summary>
            /// With no initializer, posMode starts at Center, the enum's first member.
            /// </summary>
            private ToolbarArrowPosMode posMode;
            private bool enabled = true;

            #endregion

            #region nested class

            public enum ToolbarArrowPosMode {
                Center,
                Left,
                Right
            }
            public enum ToolbarMenuButtons {
                SetTop,
                Shrink,
                Opacity,
                Glass,
                SetDark
            }

            #endregion
        }
    }
}
