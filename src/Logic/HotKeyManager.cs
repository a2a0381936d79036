using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;
using Notifications.Wpf;
using Unclassified.TxLib;
using WindowTop.DataUnits;
using static WindowTop.Helpers.Win32Native;

namespace WindowTop.Logic
{
    /// <summary>
    /// Registers the hotkeys of the settings with Windows and runs the window action of each one
    /// pressed.
    /// </summary>
    public static class HotKeyManager
    {
        /// <summary>
        /// The position of a binding is its hotkey id. The names are those of the hotkeys page.
        /// </summary>
        static readonly (Func<Settings.HotKeysType, HotKey> hotKey, string name, Action action)[] bindings =
        {
            (h => h.ActiveWinSetTop, "Set-Top", WindowManager.ActiveWinToggleSetTop),
            (h => h.AllWinsDisableSetTop, "Disable set-top for all windows", WindowManager.UnTopAllWindows),
            (h => h.ActiveWinSetOpacity, "Opacity", WindowManager.ActiveWinToggleSetOpacity),
            (h => h.ActiveWinSetClickThrough, "Click-Through", WindowManager.ActiveWinToggleClickThrough),
            (h => h.AllTransWinsSetClickThrough, "Click-Through for all opacity windows", WindowManager.AllWinsEnableClickThrough),
            (h => h.AllWinsDisableClickThrough, "Disable click-through for all windows", WindowManager.AllWinsDisableClickThrough),
            (h => h.ActiveWinShrink, "Shrink", WindowManager.ActiveWinToggleShrink),
            (h => h.AllWinsShrink, "Shrink all windows", WindowManager.AllNonMinimizedWinsShrink),
            (h => h.ActiveShrinkMouseInteract, "Shrink mouse interact", WindowManager.ActiveShrinkToggleMouseInteract),
            (h => h.AllWinsMinimizeShrinkWins, "Minimize all shrink windows", WindowManager.MinimizeAllShrunkWindows),
            (h => h.AllWinsDisableShrink, "Disable shrink for all windows", WindowManager.UnShrinkAllWindows),
            (h => h.ActiveWinSetGlass, "Glass", WindowManager.ActiveWinToggleSetGlass),
            (h => h.ActiveWinSetDark, "Dark mode", WindowManager.ActiveWinToggleSetDark),
            (h => h.AllWinsMinimize, "Minimize all windows", WindowManager.MinimizeAllWindows),
            (h => h.EnableDisableToolbar, "Enable/disable toolbar", WindowManager.EnableDisableToolbar),
        };
        static readonly List<int> registeredIds = new List<int>();
        /// <summary>
        /// Hidden message-only window that receives WM_HOTKEY.
        /// </summary>
        static HwndSource messageWindow;

        /// <summary>
        /// Called on the UI thread, which then owns the message window and receives the hotkeys.
        /// </summary>
        public static void Init()
        {
            // HWND_MESSAGE (-3) as parent makes a message-only window.
            messageWindow = new HwndSource(new HwndSourceParameters("WindowTop hotkeys") { ParentWindow = new IntPtr(-3) });
            messageWindow.AddHook(WndProc);
            LoadHotKeys();
        }

        /// <summary>
        /// A hotkey that Windows refuses is reported; the others still work.
        /// </summary>
        public static void LoadHotKeys()
        {
            UnloadHotKeys();
            for (var id = 0; id < bindings.Length; id++)
            {
                var hotKey = bindings[id].hotKey(Settings.Values.HotKeys);
                if (hotKey == null)
                    continue;
                if (RegisterHotKey(messageWindow.Handle, id, ToWin32Modifiers(hotKey.Modifiers),
                        (uint) KeyInterop.VirtualKeyFromKey(hotKey.Key)))
                    registeredIds.Add(id);
                else
                    App.Instance.ToastManager.Show(NotificationType.Warning, Tx.T("Hotkey unavailable"),
                        $"{Tx.T(bindings[id].name)} ({hotKey}): {Tx.T("Another program already uses this hotkey")}");
            }
        }

        public static void UnloadHotKeys()
        {
            foreach (var id in registeredIds)
                UnregisterHotKey(messageWindow.Handle, id);
            registeredIds.Clear();
        }

        /// <summary>
        /// Holding the keys down runs the action once, not once per key repeat.
        /// </summary>
        static uint ToWin32Modifiers(ModifierKeys modifiers)
        {
            var result = MOD_NOREPEAT;
            if ((modifiers & ModifierKeys.Alt) != 0)
                result |= MOD_ALT;
            if ((modifiers & ModifierKeys.Control) != 0)
                result |= MOD_CONTROL;
            if ((modifiers & ModifierKeys.Shift) != 0)
                result |= MOD_SHIFT;
            if ((modifiers & ModifierKeys.Windows) != 0)
                result |= MOD_WIN;
            return result;
        }

        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam carries the id given at registration, i.e. the position in bindings.
            if (msg == WM_HOTKEY)
            {
                bindings[wParam.ToInt32()].action();
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
