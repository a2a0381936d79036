/*
 * Captures a key combination typed into the control and shows it as text, raising HotKeyChanged
 * whenever the value changes. Every key press is marked handled, so the text box never receives
 * typed characters. Delete, Backspace or Escape with no modifier clears the hot key. Pressing only
 * a modifier or similar key leaves the value unchanged, so the user can hold modifiers before
 * pressing the main key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Unclassified.TxLib;
using WindowTop.DataUnits;
using WindowTop.Helpers;

namespace WindowTop.UI.Settings.Controls.HotKeyControl
{
    public partial class HotKeyEditControl : UserControl
    {
        private HotKey hotKey;

        public HotKeyEditControl()
        {
            InitializeComponent();
        }

        public event EventHandler HotKeyChanged;

        private void SetHotKeyText(HotKey hotKey)
        {
            // A null hot key shows the translated word "None".
            HotKeyTextBox.Text = hotKey != null ? hotKey.ToString() : Tx.T("None");
        }

        public HotKey HotKey
        {
            get => hotKey;
            set
            {
                hotKey = value;
                SetHotKeyText(value);
            }
        }

        private void HotKeyEditControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            var modifierKeys = Keyboard.Modifiers;
            // Alt combinations arrive as Key.System, with the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (modifierKeys == ModifierKeys.None &&
                (key == Key.Delete || key == Key.Back || key == Key.Escape))
            {
                HotKey = null;
                // The sender is null when the key is cleared; otherwise it is the new HotKey (see
                // below).
                HotKeyChanged?.Invoke(null, EventArgs.Empty);
                return;
            }

            if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt ||
                key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin ||
                key == Key.Clear || key == Key.OemClear || key == Key.Apps)
                return;

            // For example, holding Ctrl and Shift and pressing F stores HotKey(F, Control |
            // Shift).
            hotKey = new HotKey(key, modifierKeys);
            SetHotKeyText(hotKey);
            HotKeyChanged?.Invoke(hotKey, EventArgs.Empty);
        }
    }
}
