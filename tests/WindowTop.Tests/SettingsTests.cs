/*
 * Tests Settings with xunit, giving each case a new Settings placed into the shared static
 * Settings.Values. The first test points the non-public ConfigFileName at a deleted temp path and
 * turns auto-save on, so whether that file exists shows whether a change was written. It turns
 * auto-save off again in finally. The second test checks how per-process window settings are found
 * and removed.
 */
using System.IO;
using System.Reflection;
using Xunit;

// The tests share the static Settings.Values and activation state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowTop.Tests
{
    public class SettingsTests
    {
        /// <summary>Fresh default settings as Settings.Values, with auto-save off.</summary>
        internal static Settings UseFreshSettings()
        {
            Settings.DisableAutoSave();
            var settings = new Settings();
            // Replacing the static Values keeps each test free of state left by earlier ones.
            typeof(Settings).GetProperty(nameof(Settings.Values)).SetValue(null, settings);
            return settings;
        }

        [Fact]
        public void SetValue_ReplacesNullByNewInstance_AndWritesOnlyRealChanges()
        {
            var settings = UseFreshSettings();
            settings.Exclusions.Items = null;
            Assert.NotNull(settings.Exclusions.Items);

            var file = Path.GetTempFileName();
            // With the temp file deleted, its later existence proves that a save happened.
            File.Delete(file);
            typeof(Settings).GetProperty("ConfigFileName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, file);
            Settings.EnableAutoSave();
            try
            {
                // string has no parameterless constructor, so null stays null and nothing changes.
                settings.Activation.LicenseKey = null;
                // Assigning the current value does not count as a change, so no file is written
                // yet.
                settings.General.Language = settings.General.Language;
                Assert.False(File.Exists(file));

                settings.General.Language = Settings.GeneralType.LanguageType.German;
                // The enum value is written as its lowercase name in quotes.
                Assert.Contains("\"german\"", File.ReadAllText(file));
            }
            finally
            {
                Settings.DisableAutoSave();
                File.Delete(file);
            }
        }

        [Fact]
        public void WindowSettings_AreFoundAddedAndDeletedByProcessName()
        {
            var settings = UseFreshSettings();
            var first = new Settings.WindowSettingsType("notepad.exe");
            var second = new Settings.WindowSettingsType("notepad.exe");
            settings.AddWindowSettings(first);
            settings.AddWindowSettings(second);

            Assert.Same(first, settings.GetWindowSettings("notepad.exe"));
            // Lookup is case-sensitive, and a null name returns null rather than throwing.
            Assert.Null(settings.GetWindowSettings("Notepad.exe"));
            Assert.Null(settings.GetWindowSettings(null));

            // With two entries under one name, each delete removes only the first, which exposes
            // the second.
            settings.DeleteWindowSettings("notepad.exe");
            Assert.Same(second, settings.GetWindowSettings("notepad.exe"));
            settings.DeleteWindowSettings("notepad.exe");
            Assert.Null(settings.GetWindowSettings("notepad.exe"));
        }
    }
}
