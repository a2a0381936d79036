/*
 * Root of the settings tree and its persistence to settings.json. Load picks the file's folder,
 * writes defaults when the file is missing, and then deserializes it into the static Values. Save
 * serializes Values back with the shared options unless the static disableAutoSave flag is set.
 * Load has to run first, because Save writes to ConfigFileName, and Path.GetDirectoryName returns
 * null for ConfigFolder until it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using WindowTop.DataUnits;
using WindowTop.UI.Features.AutoMove;
using static WindowTop.Settings;

namespace WindowTop {
    public partial class Settings : SettingsSection {

        #region Static

        /// <summary>
        /// Enums are written as camelCase names, for example BlackList as "blackList", and integer
        /// enum values are still accepted on read.
        /// </summary>
        private static readonly JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions {
            WriteIndented = true,
            Converters = {
                new System.Text.Json.Serialization.JsonStringEnumConverter(
                    JsonNamingPolicy.CamelCase,
                    allowIntegerValues: true)
            }
        };
        private const string CONFIG_FILENAME = "settings.json";
        private static string ConfigFileName { get; set; }
        /// <summary>
        /// Folder that Load chose for settings.json; the cache is kept beside it.
        /// </summary>
        internal static string ConfigFolder => Path.GetDirectoryName(ConfigFileName);
        public static Settings Values { get; private set; }
        private static bool disableAutoSave;

        public static void DisableAutoSave() => disableAutoSave = true;
        public static void EnableAutoSave() => disableAutoSave = false;

        #endregion

        #region General

        public GeneralType General { get; set; } = new GeneralType();

        #endregion
        #region ToolBar

        public ToolBarType ToolBar { get; set; } = new ToolBarType();

        #endregion

        #region Features

        public FeaturesType Features { get; set; } = new FeaturesType();

        #endregion

        #region HotKeys

        public HotKeysType HotKeys { get; set; } = new HotKeysType();

        #endregion

        #region Exclusions

        public ExclusionsType Exclusions { get; set; } = new ExclusionsType();

        #endregion

        #region Activation

        public ActivationType Activation { get; set; } = new ActivationType();

        #endregion

        #region WindowsSettings

        public List<WindowSettingsType> WindowsSettings { get; set; } = new List<WindowSettingsType>();

        #endregion

        #region Functions

        #region WindowsSettings Function

        /// <summary>
        /// Scans the list in order and returns the first entry whose ProcessName equals processName
        /// by ordinal, case-sensitive comparison. It returns null when there is no match or
        /// processName is null.
        /// </summary>
        public WindowSettingsType GetWindowSettings(string processName) {
            if (processName == null)
                return null;
            foreach (var windowsSetting in WindowsSettings)
                if (processName == windowsSetting.ProcessName)
                    return windowsSetting;
            return null;
        }

        /// <summary>
        /// Appends without checking for an existing entry with the same ProcessName. Duplicates can
        /// therefore exist, and lookups and deletes then act only on the first of them.
        /// </summary>
        public void AddWindowSettings(WindowSettingsType windowSettings) {
            if (WindowsSettings == null)
                WindowsSettings = new List<WindowSettingsType>();
            WindowsSettings.Add(windowSettings);
            Save();
        }

        /// <summary>
        /// Removes only the first matching entry, then saves even when nothing matched; a null
        /// processName returns before saving.
        /// </summary>
        public void DeleteWindowSettings(string processName) {
            if (processName == null)
                return;
            for (var i = 0; i < WindowsSettings.Count; i++) {
                if (processName == WindowsSettings[i].ProcessName) {
                    WindowsSettings.RemoveAt(i);
                    break;
                }
            }
            Save();
        }

        #endregion

        public static void Save() {
            if (disableAutoSave)
                return;
            // On a first run Values is still null, so a default Settings is created and written.
            // Encoding.UTF8 writes a byte order mark, which ReadAllText in Load strips again.
            if (Values == null)
                Values = new Settings();
            File.WriteAllText(ConfigFileName, JsonSerializer.Serialize(Values,
                jsonSerializerOptions),
                Encoding.UTF8);
        }

        public static void Load() {
            // Installed copies keep the file in a subfolder named App.AppName under the roaming
            // application-data folder, creating it on demand; other copies keep it in the
            // application's base directory.
            if (Helpers.AppCommon.IsInstalled()) {
                string folderPath = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                App.AppName);
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
                ConfigFileName = Path.Combine(folderPath, CONFIG_FILENAME);
            }
            else {
                ConfigFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIG_FILENAME);
            }
            if (!File.Exists(ConfigFileName))
                Save();

            // If the property setters reach Save during deserialization, the flag makes it return
            // early, so nothing is written while the object is being built. Properties absent from
            // the JSON keep their initializer defaults.
            DisableAutoSave();
            Values = JsonSerializer.Deserialize<Settings>(
                File.ReadAllText(ConfigFileName, Encoding.UTF8), jsonSerializerOptions);
            EnableAutoSave();
        }

        #endregion
    }
}
