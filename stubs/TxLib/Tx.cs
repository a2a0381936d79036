// Stand-in for the TxLib translation library (not served by any registry here). The dictionary
// is plain text: a header line "key<TAB>culture<TAB>culture...", then one line per key with its
// texts in the same order, tab-separated; "\n" in a text stands for a line break and lines
// starting with '#' are comments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Unclassified.TxLib
{
    public static class Tx
    {
        const string FallbackCulture = "en";
        static readonly Dictionary<string, Dictionary<string, string>> texts =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        static string culture = FallbackCulture;

        /// <summary>Reads the dictionary from the entry assembly's embedded resource of this name.</summary>
        public static void LoadFromEmbeddedResource(string resourceName)
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            using (var stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException("Embedded resource not found", resourceName))
                Load(new StreamReader(stream));
        }

        static void Load(TextReader reader)
        {
            string[] cultures = null;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var fields = line.Split('\t');
                if (cultures == null)
                {
                    cultures = fields;
                    continue;
                }
                for (int i = 1; i < fields.Length && i < cultures.Length; i++)
                {
                    if (!texts.TryGetValue(cultures[i], out var cultureTexts))
                        texts[cultures[i]] = cultureTexts = new Dictionary<string, string>();
                    cultureTexts[fields[0]] = fields[i].Replace("\\n", "\n");
                }
            }
        }

        public static void SetCulture(string cultureName) => culture = cultureName;

        /// <summary>The text for the current culture, else the English one, else the key itself.</summary>
        public static string T(string key)
        {
            foreach (var name in new[] { culture, FallbackCulture })
                if (texts.TryGetValue(name, out var cultureTexts) && cultureTexts.TryGetValue(key, out var text))
                    return text;
            return key;
        }
    }
}
