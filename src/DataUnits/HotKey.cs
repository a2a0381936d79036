using System.Text.Json.Serialization;
using System.Windows.Input;

namespace WindowTop.DataUnits {
    /// <summary>
    /// A key with its modifiers, as bound to a global hotkey and stored in settings.json.
    /// </summary>
    public class HotKey {
        public Key Key { get; set; }
        public ModifierKeys Modifiers { get; set; }

        /// <summary>
        /// Also the constructor that System.Text.Json reads settings.json through. There is no
        /// parameterless one, so SettingsSection.SetValue keeps a cleared hotkey null.
        /// </summary>
        [JsonConstructor]
        public HotKey(Key key, ModifierKeys modifiers) {
            Key = key;
            Modifiers = modifiers;
        }

        /// <summary>
        /// Modifiers first, always in the order Ctrl, Alt, Shift, Win, then the key, e.g.
        /// "Ctrl + Alt + Z". The text also serves to find duplicate hotkeys, so equal keys must
        /// give equal text.
        /// </summary>
        public override string ToString() {
            var text = "";
            if ((Modifiers & ModifierKeys.Control) != 0)
                text += "Ctrl + ";
            if ((Modifiers & ModifierKeys.Alt) != 0)
                text += "Alt + ";
            if ((Modifiers & ModifierKeys.Shift) != 0)
                text += "Shift + ";
            if ((Modifiers & ModifierKeys.Windows) != 0)
                text += "Win + ";
            // The digit keys are named D0..D9; they show as the digit itself.
            if (Key >= Key.D0 && Key <= Key.D9)
                return text + (char) ('0' + (Key - Key.D0));
            return text + Key;
        }
    }
}
