/*
 * Drives BackupService's private timer and custom-command handlers through reflection, then checks
 * the outcome through BackupLogManager's log, the backup files and backup_status.txt. Every test
 * calls env.Save() before invoking the service, because the parameterless service gets its
 * settings from what was saved. The cases cover once-per-day scheduling at BackupTime, and a
 * manual run of listed databases that must not count as the day's scheduled backup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PgBackuperCore;
using PgBackuperService;
using Xunit;

namespace PgBackuper.Tests
{
    public class BackupServiceTests
    {
        /// <summary>
        /// Finds a non-public instance method by name and calls it. GetMethod returns null for an
        /// unknown name, so a renamed handler surfaces as a NullReferenceException, and an
        /// exception thrown inside the handler arrives wrapped in TargetInvocationException.
        /// </summary>
        internal static void Invoke(BackupService service, string method, params object[] args) =>
            typeof(BackupService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);

        /// <summary>
        /// BackupTime is set to the current minute, so the first OnTimerElapsed backs up only the
        /// first of the two selected databases. A second call in the same minute must add neither a
        /// log entry nor a file.
        /// </summary>
        [Fact]
        public void MinuteCheckAtBackupTimeBacksUpFirstSelectedDatabaseOncePerDay()
        {
            using (var env = new TestEnvironment())
            {
                string first = env.CreateDatabase("first");
                string second = env.CreateDatabase("second");
                env.Configuration.SelectedDatabases.AddRange(new[] { first, second });
                // Stay clear of an hour's end, after which the check no longer qualifies.
                if (DateTime.Now.Minute == 59 && DateTime.Now.Second > 50)
                    Thread.Sleep(TimeSpan.FromSeconds(11));
                // "HH:mm" gives a value such as 14:07, which matches the minute the handler sees
                // unless the clock moves on first.
                env.Configuration.BackupTime = DateTime.Now.ToString("HH:mm");
                env.Save();
                var service = new BackupService();

                // The timer's sender and event arguments are both passed as null.
                Invoke(service, "OnTimerElapsed", null, null);

                var entries = BackupLogManager.LoadLogEntries();
                Assert.Equal(new[] { first }, entries.Select(e => e.DatabaseName));
                Assert.True(entries[0].DatabaseSuccess, entries[0].DatabaseError);
                Assert.True(File.Exists(entries[0].FilePath));
                Assert.StartsWith(Path.Combine(env.Configuration.BackupPath, first), entries[0].FilePath);
                Assert.True(File.Exists(Path.Combine(env.Configuration.BackupPath, "backup_status.txt")));

                Invoke(service, "OnTimerElapsed", null, null);

                Assert.Single(BackupLogManager.LoadLogEntries());
                // The pattern *.backup* matches both .backup and .backup.zip, and the search is
                // recursive, so any extra dump anywhere under BackupPath fails this check.
                Assert.Single(Directory.GetFiles(env.Configuration.BackupPath, "*.backup*", SearchOption.AllDirectories));
            }
        }

        /// <summary>
        /// Custom command 128 makes the service read manual_backup_databases.txt from BackupPath.
        /// Only the listed second database is backed up, the blank line produces no entry, and the
        /// list file must be gone afterwards.
        /// </summary>
        [Fact]
        public void CustomCommand128BacksUpTheDatabasesListedInTheFile()
        {
            using (var env = new TestEnvironment())
            {
                string first = env.CreateDatabase("first");
                string second = env.CreateDatabase("second");
                env.Configuration.SelectedDatabases.AddRange(new[] { first, second });
                env.Save();
                string listFile = Path.Combine(env.Configuration.BackupPath, "manual_backup_databases.txt");
                Directory.CreateDirectory(env.Configuration.BackupPath);
                File.WriteAllLines(listFile, new[] { second, "" });

                Invoke(new BackupService(), "OnCustomCommand", 128);

                // The command finishes in the background, so the test polls the log every 200 ms
                // for up to 60 s before asserting.
                var watch = Stopwatch.StartNew();
                while (BackupLogManager.LoadLogEntries().Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(60))
                    Thread.Sleep(200);
                var entry = Assert.Single(BackupLogManager.LoadLogEntries());
                Assert.Equal(second, entry.DatabaseName);
                Assert.True(entry.DatabaseSuccess, entry.DatabaseError);
                Assert.False(Directory.Exists(Path.Combine(env.Configuration.BackupPath, first)));
                Assert.Contains(second, File.ReadAllText(Path.Combine(env.Configuration.BackupPath, "backup_status.txt")));
                Assert.False(File.Exists(listFile));

                // The manual run does not stand for the day's scheduled backup.
                env.Configuration.BackupTime = DateTime.Now.ToString("HH:mm");
                env.Save();
                // A fresh service whose BackupTime is the current minute still performs the
                // scheduled run of the first selected database. Its log entry lands after the
                // manual one.
                Invoke(new BackupService(), "OnTimerElapsed", null, null);
                Assert.Equal(new[] { second, first }, BackupLogManager.LoadLogEntries().Select(e => e.DatabaseName));
            }
        }
    }
}
