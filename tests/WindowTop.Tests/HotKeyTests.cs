/*
 * Checks HotKey's text form and that hotkeys survive the JSON options Settings keeps in a private
 * static field, which is read here by reflection.
 */
using System.Reflection;
using System.Text.Json;
using System.Windows.Input;
using WindowTop.DataUnits;
using Xunit;

namespace WindowTop.Tests
{
    public class HotKeyTests
    {
        [Fact]
        public void TextHasModifiersInFixedOrderThenTheKey()
        {
            // Control is written "Ctrl" and comes first, whatever order the flags are given in.
            Assert.Equal("Ctrl + Alt + Z", new HotKey(Key.Z, ModifierKeys.Alt | ModifierKeys.Control).ToString());
            Assert.Equal("Ctrl + Alt + Shift + Win + F5", new HotKey(Key.F5,
                ModifierKeys.Windows | ModifierKeys.Shift | ModifierKeys.Alt | ModifierKeys.Control).ToString());
            // Key.D1 is shown as its digit, "1".
            Assert.Equal("Alt + 1", new HotKey(Key.D1, ModifierKeys.Alt).ToString());
        }

        [Fact]
        public void HotKeySurvivesTheSettingsJson()
        {
            // The options that Settings.Save and Settings.Load use.
            var options = (JsonSerializerOptions) typeof(Settings)
                .GetField("jsonSerializerOptions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Settings.DisableAutoSave();
            var settings = new Settings();
            settings.HotKeys.AllWinsMinimize = new HotKey(Key.M, ModifierKeys.Control | ModifierKeys.Shift);

            var read = JsonSerializer.Deserialize<Settings>(JsonSerializer.Serialize(settings, options), options);

            Assert.Equal(Key.M, read.HotKeys.AllWinsMinimize.Key);
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, read.HotKeys.AllWinsMinimize.Modifiers);
            // ActiveWinShrink is never set here, so Alt + Q is the default a new Settings carries
            // through the round trip.
            Assert.Equal("Alt + Q", read.HotKeys.ActiveWinShrink.ToString());
            // Unassigned hotkeys stay null, as HotKeyManager and the hotkeys page expect.
            Assert.Null(read.HotKeys.ActiveWinSetGlass);
        }
    }
}
