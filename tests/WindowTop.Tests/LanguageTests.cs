/*
 * Scans each .cs file under src, outside obj folders, for literal keys passed to Tx.T or to a
 * statically imported T. It fails with the list of keys that languages.txd lacks, gives other than
 * four fields, or leaves with an empty text. The file's header is pinned to key, en, de and zh-cn.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace WindowTop.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void EveryKeyPassedToTxHasEnglishGermanAndChineseTexts()
        {
            // The runner may shadow-copy the assembly, so its folder is taken from the domain.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent folders until one holds src; at the drive root GetDirectoryName gives
            // null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(root, "src")))
                root = Path.GetDirectoryName(root);
            var src = Path.Combine(root, "src");

            var lines = File.ReadAllLines(Path.Combine(src, "languages.txd"))
                .Where(line => line.Length > 0 && !line.StartsWith("#")).Select(line => line.Split('\t')).ToList();
            Assert.Equal(new[] { "key", "en", "de", "zh-cn" }, lines[0]);
            // ToDictionary throws on a repeated key, so a key listed twice also fails the test.
            var texts = lines.Skip(1).ToDictionary(fields => fields[0]);

            var missing = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .Where(file => !file.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .SelectMany(file =>
                {
                    var code = File.ReadAllText(file);
                    // Unqualified T("...") counts only where Tx is imported statically.
                    var call = code.Contains("using static Unclassified.TxLib.Tx;") ? @"(?<![\w.])T|\bTx\.T" : @"\bTx\.T";
                    // Only a single string literal matches, with escapes kept raw: T("a\nb") gives
                    // the key a\nb with its backslash, as languages.txd writes it. The lookbehind
                    // stops names such as GetT from counting.
                    return Regex.Matches(code, $@"(?:{call})\(""((?:[^""\\]|\\.)*)""\)").Cast<Match>()
                        .Select(match => match.Groups[1].Value);
                })
                .Distinct()
                .Where(key => !texts.TryGetValue(key, out var fields) || fields.Length != 4 || fields.Any(text => text.Length == 0))
                .ToList();

            Assert.Empty(missing);
        }
    }
}
