using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PgBackuperCore
{
    /// <summary>Запись параметров PITR в pg PGDATA по каталогу WAL (пути Linux-style для restore_command).</summary>
    public static class PitrRecoveryWriter
    {
        /// <summary>
        /// Every key here is removed from postgresql.conf before the new block is written, so older
        /// recovery or standby settings cannot be left beside it. Matching ignores case.
        /// </summary>
        static readonly string[] RecoveryParamKeys =
        {
            "restore_command",
            "recovery_target_time",
            "recovery_target_xid",
            "recovery_target_lsn",
            "recovery_target_name",
            "recovery_target_timeline",
            "recovery_target_inclusive",
            "recovery_target_action",
            "promotion_trigger_file",
            "primary_conninfo",
            "promote_trigger_file"
        };

        /// <summary>
        /// The target is written exactly as given, without a zone suffix, so the server reads it in
        /// its own time zone. Checks run before any file is changed.
        /// </summary>
        public static void PreparePointInTimeRecovery(string dataDirectory, string walArchiveDirectory, DateTime recoveryTargetLocal)
        {
            if (string.IsNullOrWhiteSpace(dataDirectory))
                throw new Exception("Укажите каталог данных PGDATA.");
            if (string.IsNullOrWhiteSpace(walArchiveDirectory))
                throw new Exception("Укажите каталог с сегментами WAL.");

            string full = Path.GetFullPath(dataDirectory.Trim());
            if (!Directory.Exists(full))
                throw new Exception("Нет каталога: " + full);

            // Backslashes become forward slashes and trailing separators are removed; for example
            // C:\wal\ becomes C:/wal, which is ready for the cp template.
            string walNorm = Path.GetFullPath(walArchiveDirectory.Trim()).TrimEnd('\\', '/').Replace('\\', '/');

            // The result looks like 2024-05-01T13:45:00, with no offset.
            string targetIso = recoveryTargetLocal.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            string restoreCmd = BuildRestoreCommand(walNorm);

            // Устаревший файл PG11 и ранее удаляем, чтобы не путать сервер со старыми restore_command.
            string recoveryConfPath = Path.Combine(full, "recovery.conf");
            // The old file is deleted before recovery.signal is written, so the directory never
            // holds both recovery.conf and the signal file.
            if (File.Exists(recoveryConfPath))
                File.Delete(recoveryConfPath);

            // The server only checks that recovery.signal exists; its content is empty.
            File.WriteAllText(Path.Combine(full, "recovery.signal"), string.Empty, Encoding.UTF8);

            string confPath = Path.Combine(full, "postgresql.conf");
            MergeRecoveryTargetsIntoPostgresqlConf(confPath, restoreCmd, targetIso);
        }

        static string BuildRestoreCommand(string walNormalizedPosix)
        {
            // A single quote is refused because the command is wrapped in single quotes in the
            // conf line. The paths are double-quoted, so that a space does not split them.
            if (walNormalizedPosix.IndexOf('\'') >= 0)
                throw new Exception("Путь к каталогу WAL не должен содержать одиночную кавычку.");
            string trimmed = walNormalizedPosix.TrimEnd('/');
            return string.Format("cp \"{0}/%f\" \"%p\"", trimmed);
        }

        static void MergeRecoveryTargetsIntoPostgresqlConf(string confFile, string restoreCommandLine, string recoveryTargetIsoLine)
        {
            // Only lines whose trimmed key before '=' matches exactly are dropped; comments, blank
            // lines and lines without a key are kept as they are.
            var keysToDrop = new HashSet<string>(RecoveryParamKeys, StringComparer.OrdinalIgnoreCase);
            var outLines = new List<string>();

            if (File.Exists(confFile))
            {
                foreach (string raw in File.ReadAllLines(confFile, Encoding.UTF8))
                {
                    string t = raw.Trim();
                    if (t.Length == 0 || t.StartsWith("#", StringComparison.Ordinal))
                    {
                        outLines.Add(raw);
                        continue;
                    }
                    int eq = t.IndexOf('=');
                    // A line with '=' at position 0 has no key and is kept unchanged.
                    if (eq <= 0)
                    {
                        outLines.Add(raw);
                        continue;
                    }
                    string key = t.Substring(0, eq).Trim();
                    if (!keysToDrop.Contains(key))
                        outLines.Add(raw);
                }
            }

            // The new block always goes at the end of the file. When the same key appears more
            // than once, the server uses the last one.
            outLines.Add("# pgBackuper — Point-in-Time Recovery (строки записаны автоматически)");
            outLines.Add(string.Format("restore_command = '{0}'", NormalizeForConfLine(restoreCommandLine)));
            outLines.Add(string.Format("recovery_target_time = '{0}'", NormalizeForConfLine(recoveryTargetIsoLine)));
            outLines.Add("recovery_target_timeline = 'latest'");
            outLines.Add("recovery_target_action = 'promote'");

            // This rewrites the whole file. If it did not exist, the result holds only this block.
            // It is written without a byte-order mark, which the server's parser would reject.
            File.WriteAllLines(confFile, outLines, new UTF8Encoding(false));
        }

        static string NormalizeForConfLine(string v)
        {
            return (v ?? "").Replace("'", "''");
        }
    }
}
