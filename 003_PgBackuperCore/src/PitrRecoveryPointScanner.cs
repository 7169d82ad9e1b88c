/*
 * Collects recovery points for the user to pick from. Scan reads backup_label from the given
 * PGDATA directory or its direct subfolders, parses *.backup files under the WAL directory for
 * START TIME and STOP TIME lines, and adds one summary entry for numbered WAL segments. All three
 * feed one shared list, which is then sorted by time. Errors while walking the WAL directory are
 * swallowed, but a failing backup_label read is not caught.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PgBackuperCore
{
    /// <summary>Пункт восстановления PITR для выбора пользователем.</summary>
    public sealed class PitrRecoveryPoint
    {
        /// <summary>Точное время для PITR в UTC; null — без точного времени (диапазон WAL или неразобранная строка).</summary>
        public DateTime? InstantUtc { get; set; }

        /// <summary>
        /// SourcePath is the file or directory the entry came from, such as a backup_label path or
        /// the WAL directory.
        /// </summary>
        public string Description { get; set; }
        public string SourcePath { get; set; }

        public PitrRecoveryPoint()
        {
            Description = "";
            SourcePath = "";
        }
    }

    public static class PitrRecoveryPointScanner
    {
        /// <summary>
        /// Matches 8 to 10 hex digits, optionally followed by a dot, 14 hex digits and ".backup",
        /// in any case. IsWalRelevantFile uses it only to exclude such names.
        /// </summary>
        static readonly Regex WalSegmentNameRegex = new Regex(
            @"^[0-9A-F]{8,10}(\.[0-9A-F]{14}\.backup)?$",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Сканирует каталоги PGDATA (по PG_VERSION) на backup_label, а каталог WAL — на файлы *.backup
        /// и нумерованные сегменты.
        /// </summary>
        public static List<PitrRecoveryPoint> Scan(string dataDirectoryRoot, string walArchiveDirectory)
        {
            var results = new List<PitrRecoveryPoint>();

            if (!string.IsNullOrWhiteSpace(dataDirectoryRoot))
            {
                // Each PGDATA found contributes its backup_label, tagged with that folder's leaf
                // name.
                foreach (string pgdata in EnumerateDistinctPgDataDirectories(dataDirectoryRoot.Trim()))
                {
                    ScanLabelFile(Path.Combine(pgdata, "backup_label"), pgdata, results);
                }
            }

            if (!string.IsNullOrWhiteSpace(walArchiveDirectory))
            {
                string wal = Path.GetFullPath(walArchiveDirectory.Trim());
                if (Directory.Exists(wal))
                {
                    foreach (string f in EnumerateWalFiles(wal))
                        TryParseWalMetadata(f, results);

                    ScanPlainWalSegmentCatalog(wal, results);
                }
            }

            // Entries without a timestamp get DateTime.MaxValue as their key, so they sort after
            // every dated one. Ties are ordered by description, ignoring case.
            return results
                .OrderBy(p => p.InstantUtc ?? DateTime.MaxValue)
                .ThenBy(p => p.Description, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static IEnumerable<string> EnumerateDistinctPgDataDirectories(string rootDirectory)
        {
            rootDirectory = Path.GetFullPath(rootDirectory);
            if (!Directory.Exists(rootDirectory))
                yield break;

            // A root that is itself a PGDATA is returned alone, and its subfolders are not
            // searched. Otherwise only direct children holding PG_VERSION count, one level deep.
            if (File.Exists(Path.Combine(rootDirectory, "PG_VERSION")))
            {
                yield return rootDirectory;
                yield break;
            }

            foreach (string d in Directory.GetDirectories(rootDirectory))
            {
                if (!File.Exists(Path.Combine(d, "PG_VERSION")))
                    continue;
                yield return d;
            }
        }

        static void ScanLabelFile(string path, string source, List<PitrRecoveryPoint> bag)
        {
            if (!File.Exists(path))
                return;
            // The trailing separator is trimmed first, or GetFileName would return an empty
            // string. For /restore/base_01/ the leaf is base_01.
            string srcLeaf = Path.GetFileName(source.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // This read is not inside a try, so a failure here propagates out of Scan.
            ParseBackupLabelText(File.ReadAllText(path, Encoding.UTF8), path, bag, srcLeaf);
        }

        static void TryParseWalMetadata(string walFilePath, List<PitrRecoveryPoint> bag)
        {
            try
            {
                string text = File.ReadAllText(walFilePath, Encoding.UTF8);
                // A file without either key is skipped before parsing. Any read or parse exception
                // is dropped, so one bad file does not stop the scan.
                if (text.IndexOf("START TIME", StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf("STOP TIME", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return;
                }
                ParseBackupLabelText(text, walFilePath, bag, null);
            }
            catch
            {
            }
        }

        /// <summary>Строки в формате <c>KEY:</c> значение (backup_label, метаданные WAL, …).</summary>
        static void ParseBackupLabelText(string text, string sourcePath, List<PitrRecoveryPoint> bag, string sourceChainKey)
        {
            // Line breaks of any style are accepted. Empty pieces from mixed endings are caught by
            // the empty-line check below.
            foreach (string line in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                string t = line.Trim();
                if (t.Length == 0 || t.StartsWith("#", StringComparison.Ordinal))
                    continue;

                // Only the first colon splits the key from the value, so a time like 13:45:00
                // stays whole in the value. A line with no colon, or one starting with a colon, is
                // skipped.
                int colon = t.IndexOf(':');
                if (colon <= 0)
                    continue;

                string key = t.Substring(0, colon).Trim();
                string value = t.Substring(colon + 1).Trim();

                if (value.Length == 0)
                    continue;

                // Only START TIME and STOP TIME, in any case, make entries, one per matching line.
                // A label holding both gives two points.
                if (!(key.Equals("START TIME", StringComparison.OrdinalIgnoreCase) ||
                      key.Equals("STOP TIME", StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // A value that cannot be parsed still becomes an entry without a time, showing the
                // key and at most 80 characters of the value.
                if (!TryParsePgLocalTimestamp(value, out DateTime utc))
                {
                    bag.Add(new PitrRecoveryPoint
                    {
                        InstantUtc = null,
                        Description = string.Format(
                            "Строка {0}: не разобрана ({1}).",
                            key,
                            Truncate(value, 80)),
                        SourcePath = sourcePath
                    });
                    continue;
                }

                string prefix = key.Equals("START TIME", StringComparison.OrdinalIgnoreCase)
                    ? "Начало базовой копии"
                    : "Конец базовой копии";

                string baseDescription = prefix;
                // Only labels read from a PGDATA folder carry a key, which adds that folder's name
                // to the description. WAL metadata passes null.
                if (!string.IsNullOrEmpty(sourceChainKey))
                    baseDescription += "; подпись сжатой копии в имени файла — " + sourceChainKey + " (бэкап разворачивается без zip-хвоста). ";

                bag.Add(new PitrRecoveryPoint
                {
                    InstantUtc = utc,
                    Description = baseDescription + "(" + key + ") — указать точное время UTC или +08:00.",
                    SourcePath = sourcePath
                });
            }
        }

        static bool TryParsePgLocalTimestamp(string raw, out DateTime utc)
        {
            utc = default;
            string r = (raw ?? "").Trim();
            if (r.Length == 0)
                return false;

            var inv = CultureInfo.InvariantCulture;
            // A trailing " UTC" is cut off and the rest is parsed as universal time. If that
            // fails, the shortened string goes on to the general parse below.
            if (r.EndsWith(" UTC", StringComparison.OrdinalIgnoreCase))
            {
                r = r.Substring(0, r.Length - 4).Trim();
                if (DateTime.TryParse(
                        r,
                        inv,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                        out DateTime dUtc))
                {
                    utc = DateTime.SpecifyKind(dUtc, DateTimeKind.Utc);
                    return true;
                }
            }

            if (DateTime.TryParse(r, inv, DateTimeStyles.RoundtripKind, out DateTime parsed))
            {
                // With RoundtripKind, a value with no zone comes back Unspecified and is taken as
                // already UTC. One with an offset comes back Local and is converted. One ending in
                // Z stays Utc.
                if (parsed.Kind == DateTimeKind.Unspecified)
                    utc = DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
                else if (parsed.Kind == DateTimeKind.Local)
                    utc = parsed.ToUniversalTime();
                else
                    utc = parsed;
                return true;
            }

            return false;
        }

        static IEnumerable<string> EnumerateWalFiles(string dir)
        {
            try
            {
                // The search covers all subdirectories and runs here, so any exception, such as for
                // a missing or unreadable directory, gives an empty result.
                return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                    .Where(IsWalRelevantFile).ToList();
            }
            catch
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Keeps names ending in .backup unless the regex matches, so plain segments without that
        /// suffix never count here.
        /// </summary>
        static bool IsWalRelevantFile(string path)
        {
            string name = Path.GetFileName(path);
            if (!name.EndsWith(".backup", StringComparison.OrdinalIgnoreCase))
                return false;
            if (WalSegmentNameRegex.IsMatch(name))
                return false;
            return true;
        }

        static void ScanPlainWalSegmentCatalog(string walDir, List<PitrRecoveryPoint> bag)
        {
            try
            {
                // File names are gathered from all subdirectories, and a name found in two folders
                // counts once. Sorting gives the lowest and highest name for the summary, and an
                // empty set adds nothing.
                List<string> names = Directory.EnumerateFiles(walDir, "*", SearchOption.AllDirectories)
                    .Select(Path.GetFileName)
                    .Where(x => !string.IsNullOrEmpty(x) && IsNumberedWalSegmentName(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(a => a, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                if (names.Count == 0)
                    return;

                // A single entry with no time covers the whole set, naming how many segments there
                // are and the first and last name.
                bag.Add(new PitrRecoveryPoint
                {
                    InstantUtc = null,
                    Description = string.Format("В каталоге WAL лежат {0} нумерованных сегментов ({1} … {2}) — время PITR можно взять из пункта «фиксированная дата/время» после единичного копирования PGData, либо из имени архива копии.", names.Count, names[0], names[names.Count - 1]),
                    SourcePath = walDir
                });
            }
            catch
            {
            }
        }

        static bool IsNumberedWalSegmentName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            string x = name;
            // Only an exact ".backup" after the first dot is stripped. A name like
            // 000000010000000000000002.00000028.backup has more after its first dot and is
            // rejected. What remains must be exactly 24 hex digits.
            int dot = x.IndexOf('.');
            if (dot >= 0)
            {
                if (x.Substring(dot).ToLowerInvariant() == ".backup")
                    x = x.Substring(0, dot);
                else
                    return false;
            }
            if (x.Length != 24)
                return false;
            foreach (char c in x)
                if (!Uri.IsHexDigit(c))
                    return false;
            return true;
        }

        static string Truncate(string s, int len)
        {
            // Null, empty or short text is returned unchanged. Longer text is cut to len
            // characters plus an ellipsis.
            if (string.IsNullOrEmpty(s) || s.Length <= len)
                return s;
            return s.Substring(0, len) + "…";
        }
    }
}
