using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace WindowTop {
    /// <summary>
    /// State the program keeps for itself between runs (not user settings), in cache.json beside
    /// settings.json.
    /// </summary>
    public class Cache {
        private const string CACHE_FILENAME = "cache.json";
        /// <summary>
        /// Set only by Load; nothing is saved before it has run.
        /// </summary>
        private static string cacheFileName;
        public static Cache Values { get; private set; }

        public ShrinkFeatureType ShrinkFeature { get; set; } = new ShrinkFeatureType();

        /// <summary>
        /// Runs once at start, after Settings.Load has chosen the folder. Values is still null while
        /// the file is read, so the setters' saves write nothing half-built; the save at the end
        /// creates the file on the first run.
        /// </summary>
        public static void Load() {
            cacheFileName = Path.Combine(Settings.ConfigFolder, CACHE_FILENAME);
            Values = File.Exists(cacheFileName)
                ? JsonSerializer.Deserialize<Cache>(File.ReadAllText(cacheFileName, Encoding.UTF8))
                : new Cache();
            Save();
        }

        public static void Save() {
            if (Values == null)
                return;
            File.WriteAllText(cacheFileName, JsonSerializer.Serialize(Values), Encoding.UTF8);
        }

        /// <summary>
        /// Processes that have shrunk windows. Shrinking moves the real window off-screen, so a
        /// process still listed after a crash gets its windows recentred when they are found again.
        /// </summary>
        public class ShrinkFeatureType : CacheEntity {
            public List<string> Processes {
                get => processes;
                set => SetValue(value, ref processes);
            }

            public void AddProcessIfNotExists(string processName) {
                if (processes.Contains(processName))
                    return;
                processes.Add(processName);
                Save();
            }

            public void RemoveProcessIfExists(string processName) {
                if (processes.Remove(processName))
                    Save();
            }

            private List<string> processes = new List<string>();
        }
    }
}
