/*
 * Binds the settings page's hotkey editor controls to the stored hotkey settings and marks editors
 * that share a key. The constructor copies each stored hotkey into its editor, then runs every
 * editor through OnHotKeyChangedEvent. That method keeps a map from each hotkey's string form to
 * the editors showing it, and paints editors red whenever two of them share a key. Global hotkeys
 * are unloaded while the page is loaded and the settings window has focus, a state tracked by
 * IsHotKeysWindowActive. They are reloaded when the window loses focus or closes, or when the page
 * unloads. Change handlers write an editor's new key into settings, and remove buttons clear both
 * the editor and the stored value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NLog;
using WindowTop.Logic;
using static WindowTop.Settings;
using WindowTop.UI.Settings.Controls.HotKeyControl;

namespace WindowTop.UI.Settings.Views
{
    /// <summary>
    /// Interaction logic for HotKeysView.xaml
    /// </summary>
    public partial class HotKeysView
    {
        /// <summary>
        /// Re-read from Values on every access, so each handler writes into whatever HotKeys object
        /// Settings holds at that moment.
        /// </summary>
        static HotKeysType HotKeys => Values.HotKeys;
        /// <summary>
        /// Set by the constructor and the Activated handler, cleared on deactivate, close and
        /// unload; the set-top change handler reads it to decide whether to reload global hotkeys.
        /// </summary>
        public static bool IsHotKeysWindowActive { get; private set; }
        /// <summary>
        /// Maps a hotkey's ToString() text to the editors currently showing it; a list with more
        /// than one entry is a collision. Stale entries are pruned only when OnHotKeyChangedEvent
        /// runs, and lists left empty stay in the map.
        /// </summary>
        private readonly Dictionary<string,List<HotKeyEditControl>> usedHotKeys = new Dictionary<string, List<HotKeyEditControl>>();
        /// <summary>
        /// Taken from the set-top editor right after InitializeComponent, before any red is
        /// applied, and used to restore the colour of every editor.
        /// </summary>
        private readonly Brush defaultHotKeyForeground;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public HotKeysView()
        {
            InitializeComponent();
            defaultHotKeyForeground = HotKeySetTopEditControl.Foreground;
            // Copies each stored hotkey into its editor so the page opens showing the current
            // settings.
            HotKeySetTopEditControl.HotKey = HotKeys.ActiveWinSetTop;
            HotKeyDisableAllSetTopEditControl.HotKey = HotKeys.AllWinsDisableSetTop;
            HotKeyOpacityEditControl.HotKey = HotKeys.ActiveWinSetOpacity;
            HotKeyClickThroughEditControl.HotKey = HotKeys.ActiveWinSetClickThrough;
            HotKeyClickThroughAllEditControl.HotKey = HotKeys.AllTransWinsSetClickThrough;
            HotKeyDisableAllClickThroughEditControl.HotKey = HotKeys.AllWinsDisableClickThrough;
            HotKeyShrinkEditControl.HotKey = HotKeys.ActiveWinShrink;
            HotKeyShrinkAllEditControl.HotKey = HotKeys.AllWinsShrink;
            HotKeyShrinkInteractEditControl.HotKey = HotKeys.ActiveShrinkMouseInteract;
            HotKeyMinimizeAllShrinkEditControl.HotKey = HotKeys.AllWinsMinimizeShrinkWins;
            HotKeyDisableAllShrinkEditControl.HotKey = HotKeys.AllWinsDisableShrink;
            HotKeyGlassEditControl.HotKey = HotKeys.ActiveWinSetGlass;
            HotKeySetDarkEditControl.HotKey = HotKeys.ActiveWinSetDark;
            HotKeyAllWinsMinimizeEditControl.HotKey = HotKeys.AllWinsMinimize;
            EnableDisableToolbarEditControl.HotKey = HotKeys.EnableDisableToolbar;

            // Registering the editors one by one fills usedHotKeys. Each call repaints every list,
            // so once the last call has run, all editors that were loaded with a shared key are
            // red.
            OnHotKeyChangedEvent(HotKeySetTopEditControl);
            OnHotKeyChangedEvent(HotKeyDisableAllSetTopEditControl);
            OnHotKeyChangedEvent(HotKeyOpacityEditControl);
            OnHotKeyChangedEvent(HotKeyClickThroughEditControl);
            OnHotKeyChangedEvent(HotKeyClickThroughAllEditControl);
            OnHotKeyChangedEvent(HotKeyDisableAllClickThroughEditControl);
            OnHotKeyChangedEvent(HotKeyShrinkEditControl);
            OnHotKeyChangedEvent(HotKeyShrinkAllEditControl);
            OnHotKeyChangedEvent(HotKeyShrinkInteractEditControl);
            OnHotKeyChangedEvent(HotKeyMinimizeAllShrinkEditControl);
            OnHotKeyChangedEvent(HotKeyDisableAllShrinkEditControl);
            OnHotKeyChangedEvent(HotKeyGlassEditControl);
            OnHotKeyChangedEvent(HotKeySetDarkEditControl);
            OnHotKeyChangedEvent(HotKeyAllWinsMinimizeEditControl);
            OnHotKeyChangedEvent(EnableDisableToolbarEditControl);

            // From here on, global hotkeys stay unloaded while this page is open and the settings
            // window is focused, and the flag records that state.
            HotKeyManager.UnloadHotKeys();
            IsHotKeysWindowActive = true;
            // The handlers are static methods, so the Unloaded lambda can remove the same
            // delegates. CurrentInstance is dereferenced here, so it must exist before this page
            // is constructed.
            SettingsWindow.CurrentInstance.Activated += OnSettingsWindowActivated;
            SettingsWindow.CurrentInstance.Deactivated += OnSettingsWindowDeactivated;
            SettingsWindow.CurrentInstance.Closing += OnSettingsWindowClosing;
            // On unload the page clears the flag, re-registers global hotkeys from the current
            // settings and detaches the window handlers, so later focus changes no longer toggle
            // hotkeys.
            Unloaded += (sender, args) =>
            {
                IsHotKeysWindowActive = false;
                HotKeyManager.LoadHotKeys();
                SettingsWindow.CurrentInstance.Activated -= OnSettingsWindowActivated;
                SettingsWindow.CurrentInstance.Deactivated -= OnSettingsWindowDeactivated;
                SettingsWindow.CurrentInstance.Closing -= OnSettingsWindowClosing;
            };  
        }

        /// <summary>
        /// Re-registers global hotkeys when the settings window closes while this page is still
        /// loaded.
        /// </summary>
        private static void OnSettingsWindowClosing(object sender, CancelEventArgs e)
        {
            IsHotKeysWindowActive = false;
            HotKeyManager.LoadHotKeys();
        }

        /// <summary>
        /// When focus moves to another window, global hotkeys are loaded again so they are active
        /// outside the settings window, including any keys stored while the page had focus.
        /// </summary>
        private static void OnSettingsWindowDeactivated(object sender, EventArgs e)
        {
            IsHotKeysWindowActive = false;
            HotKeyManager.LoadHotKeys();
        }
        
        /// <summary>
        /// When the window regains focus, hotkeys are unloaded again and the flag is set, as in the
        /// constructor.
        /// </summary>
        private static void OnSettingsWindowActivated(object sender, EventArgs e)
        {
            IsHotKeysWindowActive = true;
            HotKeyManager.UnloadHotKeys();
        }

        /// <summary>
        /// Re-indexes one editor in usedHotKeys and recolours all editors. Returns false when the
        /// editor's key is now shared with another editor, and true when it is unique or empty.
        /// Example: set-top holds Ctrl+T and opacity is changed to Ctrl+T. The Ctrl+T list becomes
        /// [set-top, opacity], both turn red, and the call returns false. If opacity is later
        /// changed to Ctrl+O, it is pruned from the Ctrl+T list, which then holds one entry, so
        /// set-top goes back to the default colour.
        /// </summary>
        private bool OnHotKeyChangedEvent(HotKeyEditControl hotKeyEditControl)
        {
            // Runs on every change, including calls from remove buttons. After this, only the
            // set-top handler and the window and unload handlers load global hotkeys again.
            HotKeyManager.UnloadHotKeys();
            // The ToString() text is the identity used for collision checks, so two hotkeys with
            // equal text count as the same key; null means the editor is empty.
            var stringHotKeyForControl = hotKeyEditControl.HotKey?.ToString();
            var newHotKeyPressed = true;
            // The first pass drops every editor whose current key text no longer matches the list
            // it sits in, which covers editors that were changed or cleared. A null key never
            // equals a string, so cleared editors are always dropped.
            foreach (var key in usedHotKeys)
            {
                if (key.Value != null)
                {
                    for (var i = 0; i < key.Value.Count; i++ )
                    {
                        if (key.Key.Equals(key.Value[i].HotKey?.ToString())) continue;
                        // RemoveAt shifts the next element into index i, so i is stepped back to
                        // check that element too. Only list contents change, not the dictionary,
                        // so enumerating usedHotKeys stays valid.
                        key.Value.RemoveAt(i);
                        i--;
                    }
                }
            }
            if (stringHotKeyForControl!= null)
            {
                
                if (!usedHotKeys.ContainsKey(stringHotKeyForControl))
                {
                    // The first editor with this key text gets a new list.
                    usedHotKeys.Add(stringHotKeyForControl, new List<HotKeyEditControl>());
                }
                var list = usedHotKeys[stringHotKeyForControl];
                // Re-running an editor with an unchanged key would otherwise add it a second time,
                // making the count 2 and flagging the editor against itself.
                if (!list.Contains(hotKeyEditControl))
                {
                    list.Add(hotKeyEditControl);
                }
                
            }
            else
            {
                // An empty editor is in no list, so the recolour loop below never reaches it; its
                // colour is reset here instead.
                hotKeyEditControl.Foreground = defaultHotKeyForeground;
            }

            // Every listed editor is recoloured, not just the one passed in, so an editor whose
            // partner moved to another key also loses its red. Empty lists fall into the else
            // branch and do nothing.
            foreach (var keys in usedHotKeys)
            {
                if (keys.Value.Count > 1)
                {
                    foreach (var usedHotKeyEditControl in keys.Value)
                    {
                        Control control = usedHotKeyEditControl;
                        control.Foreground = Brushes.Red;
                        // Only the editor passed in decides the result; collisions between other
                        // editors do not make this call return false.
                        if (control == hotKeyEditControl)
                        {
                            newHotKeyPressed = false;
                        }
                    }
                }
                else
                {
                    foreach (var usedHotKeyEditControl in keys.Value)
                    {
                        var control = (Control) usedHotKeyEditControl;
                        control.Foreground = defaultHotKeyForeground;
                    }
                }
            }
            return newHotKeyPressed;
        }

        /// <summary>
        /// Shared pattern for the change handlers: log the change, update the collision map, then
        /// write the editor's key into settings.
        /// </summary>
        private void HotKeySetTopEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Set-Top");
            // A colliding key is shown in red but not stored, so the earlier setting stays in
            // effect.
            if (!OnHotKeyChangedEvent(HotKeySetTopEditControl)) return;
            HotKeys.ActiveWinSetTop = HotKeySetTopEditControl.HotKey;
            // Re-registers global hotkeys straight away once a valid set-top key has been stored,
            // unless the page is capturing key presses.
            if (!IsHotKeysWindowActive)
                HotKeyManager.LoadHotKeys();
        }

        /// <summary>
        /// Same guard as set-top, but global hotkeys are not reloaded here. They stay unloaded
        /// until the window loses focus or closes, or the page unloads.
        /// </summary>
        private void HotKeyOpacityEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Opacity");
            if (!OnHotKeyChangedEvent(HotKeyOpacityEditControl)) return;
            HotKeys.ActiveWinSetOpacity = HotKeyOpacityEditControl.HotKey;
        }

        /// <summary>
        /// Guarded: a key shared with another editor is not written to settings.
        /// </summary>
        private void HotKeyClickThroughEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Click-Through");
            if (!OnHotKeyChangedEvent(HotKeyClickThroughEditControl)) return;
            HotKeys.ActiveWinSetClickThrough = HotKeyClickThroughEditControl.HotKey;
        }

        /// <summary>
        /// Guarded the same way; only a unique or empty key is stored.
        /// </summary>
        private void HotKeyClickThroughAllEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Click-Through All");
            if (!OnHotKeyChangedEvent(HotKeyClickThroughAllEditControl)) return;
            HotKeys.AllTransWinsSetClickThrough = HotKeyClickThroughAllEditControl.HotKey;
        }

        /// <summary>
        /// Guarded: a collision leaves the stored shrink key unchanged.
        /// </summary>
        private void HotKeyShrinkEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Shrink");
            if (!OnHotKeyChangedEvent(HotKeyShrinkEditControl)) return;
            HotKeys.ActiveWinShrink = HotKeyShrinkEditControl.HotKey;
        }

        /// <summary>
        /// Guarded: a collision leaves the stored mouse-interact key unchanged.
        /// </summary>
        private void HotKeyShrinkInteractEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Shrink enable/disable mouse interact");
            if (!OnHotKeyChangedEvent(HotKeyShrinkInteractEditControl)) return;
            HotKeys.ActiveShrinkMouseInteract = HotKeyShrinkInteractEditControl.HotKey;
        }

        /// <summary>
        /// Guarded: a collision leaves the stored shrink-all key unchanged.
        /// </summary>
        private void HotKeyShrinkAllEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Shrink All");
            if (!OnHotKeyChangedEvent(HotKeyShrinkAllEditControl)) return;
            HotKeys.AllWinsShrink = HotKeyShrinkAllEditControl.HotKey;
        }

        private void HotKeyGlassEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Glass");
            // The collision result is ignored here, so the key is stored even while the editor is
            // shown in red.
            OnHotKeyChangedEvent(HotKeyGlassEditControl);
            HotKeys.ActiveWinSetGlass = HotKeyGlassEditControl.HotKey;
        }

        private void HotKeySetDarkEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Set dark");
            // Result ignored as above; the key is stored whether or not it collides.
            OnHotKeyChangedEvent(HotKeySetDarkEditControl);
            HotKeys.ActiveWinSetDark = HotKeySetDarkEditControl.HotKey;
        }

        private void HotKeyDisableAllClickThroughEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Disable click-through for all windows");
            // Result ignored; the key is stored even when shared.
            OnHotKeyChangedEvent(HotKeyDisableAllClickThroughEditControl);
            HotKeys.AllWinsDisableClickThrough =
                HotKeyDisableAllClickThroughEditControl.HotKey;
        }

        private void HotKeyDisableAllSetTopEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Enable set-top mode for all windows");
            // Result ignored; the editor's key is stored regardless of collisions.
            OnHotKeyChangedEvent(HotKeyDisableAllSetTopEditControl);
            HotKeys.AllWinsDisableSetTop = HotKeyDisableAllSetTopEditControl.HotKey;
        }

        private void HotKeyDisableAllShrinkEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Disable shrink mode for all windows");
            // Result ignored; the key is stored regardless of collisions.
            OnHotKeyChangedEvent(HotKeyDisableAllShrinkEditControl);
            HotKeys.AllWinsDisableShrink = HotKeyDisableAllShrinkEditControl.HotKey;
        }

        private void HotKeyMinimizeAllShrinkEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Minimize all shrink windows");
            // Result ignored; the key is stored regardless of collisions.
            OnHotKeyChangedEvent(HotKeyMinimizeAllShrinkEditControl);
            HotKeys.AllWinsMinimizeShrinkWins = HotKeyMinimizeAllShrinkEditControl.HotKey;
        }

        private void HotKeyAllWinsMinimizeEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Minimize all windows");
            // Result ignored; the key is stored regardless of collisions.
            OnHotKeyChangedEvent(HotKeyAllWinsMinimizeEditControl);
            HotKeys.AllWinsMinimize = HotKeyAllWinsMinimizeEditControl.HotKey;
        }

        private void EnableDisableToolbarEditControl_OnHotKeyChanged(object sender, EventArgs e)
        {
            log.Info("HotKey - Enable/disable toolbar");
            // Result ignored; the key is stored regardless of collisions.
            OnHotKeyChangedEvent(EnableDisableToolbarEditControl);
            HotKeys.EnableDisableToolbar = EnableDisableToolbarEditControl.HotKey;
        }

        private void RemoveSetTopHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Set-Top HotKey");
            // The editor is cleared before OnHotKeyChangedEvent runs, so the first pass drops it
            // from its list and its colour is reset. An editor it collided with returns to the
            // default colour if it is now alone.
            HotKeySetTopEditControl.HotKey = null;
            OnHotKeyChangedEvent(HotKeySetTopEditControl);
            // The setting is cleared directly instead of copied from the editor, with the same
            // null result.
            HotKeys.ActiveWinSetTop = null;
        }

        private void RemoveOpacityHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Opacity HotKey");
            HotKeyOpacityEditControl.HotKey = null;
            // Same clear-then-reindex order as the set-top remove button.
            OnHotKeyChangedEvent(HotKeyOpacityEditControl);
            HotKeys.ActiveWinSetOpacity = null;
        }

        private void RemoveClickThroughKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Click-Through HotKey");
            HotKeyClickThroughEditControl.HotKey = null;
            // Clear, re-index, then null the stored click-through key.
            OnHotKeyChangedEvent(HotKeyClickThroughEditControl);
            HotKeys.ActiveWinSetClickThrough = null;
        }

        private void RemoveClickThroughAllHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Click-Through for all opacity windows HotKey");
            HotKeyClickThroughAllEditControl.HotKey = null;
            // Clear, re-index, then null the stored key.
            OnHotKeyChangedEvent(HotKeyClickThroughAllEditControl);
            HotKeys.AllTransWinsSetClickThrough = null;
        }

        private void RemoveShrinkHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Shrink HotKey");
            HotKeyShrinkEditControl.HotKey = null;
            // Clear, re-index, then null the stored shrink key.
            OnHotKeyChangedEvent(HotKeyShrinkEditControl);
            HotKeys.ActiveWinShrink = null;
        }

        private void RemoveHotKeyShrinkInteract_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Shrink mouse interact HotKey");
            HotKeyShrinkInteractEditControl.HotKey = null;
            // Clear, re-index, then null the stored mouse-interact key.
            OnHotKeyChangedEvent(HotKeyShrinkInteractEditControl);
            HotKeys.ActiveShrinkMouseInteract = null;
        }

        private void RemoveShrinkAllHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Shrink for all windows HotKey");
            HotKeyShrinkAllEditControl.HotKey = null;
            // Clear, re-index, then null the stored shrink-all key.
            OnHotKeyChangedEvent(HotKeyShrinkAllEditControl);
            HotKeys.AllWinsShrink = null;
        }

        private void RemoveGlassHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Glass HotKey");
            HotKeyGlassEditControl.HotKey = null;
            // Clear, re-index, then null the stored glass key.
            OnHotKeyChangedEvent(HotKeyGlassEditControl);
            HotKeys.ActiveWinSetGlass = null;
        }

        private void RemoveSetDarkHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset Dark Mode HotKey");
            HotKeySetDarkEditControl.HotKey = null;
            // Clear, re-index, then null the stored dark key.
            OnHotKeyChangedEvent(HotKeySetDarkEditControl);
            HotKeys.ActiveWinSetDark = null;
        }

        private void OnDisableAllClickThroughDelete_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset disable click through mode for all windows HotKey");
            HotKeyDisableAllClickThroughEditControl.HotKey = null;
            OnHotKeyChangedEvent(HotKeyDisableAllClickThroughEditControl);
            // The editor's key is already null here, so this stores null, matching the earlier
            // remove handlers.
            HotKeys.AllWinsDisableClickThrough =
                HotKeyDisableAllClickThroughEditControl.HotKey;
        }

        private void RemoveUnTopAllHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset untop all windows HotKey");
            HotKeyDisableAllSetTopEditControl.HotKey = null;
            OnHotKeyChangedEvent(HotKeyDisableAllSetTopEditControl);
            // Stores the editor's key, which is null after the line above.
            HotKeys.AllWinsDisableSetTop = HotKeyDisableAllSetTopEditControl.HotKey;
        }

        private void RemoveUnShrinkAllHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset unshrink all windows HotKey");
            HotKeyDisableAllShrinkEditControl.HotKey = null;
            OnHotKeyChangedEvent(HotKeyDisableAllShrinkEditControl);
            // Stores the editor's now-null key.
            HotKeys.AllWinsDisableShrink = HotKeyDisableAllShrinkEditControl.HotKey;
        }

        private void RemoveMinimizeAllShrinkHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset minimize all shrink windows HotKey");
            HotKeyMinimizeAllShrinkEditControl.HotKey = null;
            OnHotKeyChangedEvent(HotKeyMinimizeAllShrinkEditControl);
            // Stores the editor's now-null key.
            HotKeys.AllWinsMinimizeShrinkWins = HotKeyMinimizeAllShrinkEditControl.HotKey;
        }
        private void RemoveAllWinsMinimizeHotKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Unset minimize all windows hotkey");
            HotKeyAllWinsMinimizeEditControl.HotKey = null;
            OnHotKeyChangedEvent(HotKeyAllWinsMinimizeEditControl);
            // Stores the editor's now-null key.
            HotKeys.AllWinsMinimize = HotKeyAllWinsMinimizeEditControl.HotKey;
        }
        private void EnableDisableToolbarEditControlRemove_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Remove hotkey for enable/disable toolbar");
            EnableDisableToolbarEditControl.HotKey = null;
            OnHotKeyChangedEvent(EnableDisableToolbarEditControl);
            // Stores the editor's now-null key; global hotkeys stay unloaded after this, as after
            // every call to OnHotKeyChangedEvent.
            HotKeys.EnableDisableToolbar = EnableDisableToolbarEditControl.HotKey;
        }
    }
}
