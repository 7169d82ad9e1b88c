/*
 * Runs BackupManager.PerformBackupWithReport against real databases built by TestEnvironment, then
 * checks the returned report and the files left under BackupPath. Each test fills
 * env.Configuration before passing it to the BackupManager constructor, and reads the outcome from
 * the run's Success flag and its Results list. The cases cover which selected databases are
 * dumped, zip packaging, retention by KeepBackupsCount in per-database and shared folders, and the
 * error reported for a database that does not exist.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PgBackuperCore;
using Xunit;

namespace PgBackuper.Tests
{
    public class BackupManagerTests
    {
        /// <summary>
        /// Two databases are selected, but the report must hold one successful result, for the
        /// first only. That result is a .backup.zip whose single entry is the .backup dump, as the
        /// test name requires for an unregistered run.
        /// </summary>
        [Fact]
        public void UnregisteredRunBacksUpOnlyTheFirstDatabaseIntoAZip()
        {
            using (var env = new TestEnvironment())
            {
                string first = env.CreateDatabase("first");
                string second = env.CreateDatabase("second");
                env.Configuration.SelectedDatabases.AddRange(new[] { first, second });

                var run = new BackupManager(env.Configuration).PerformBackupWithReport();

                Assert.True(run.Success);
                var result = Assert.Single(run.Results);
                Assert.Equal(first, result.Database);
                Assert.EndsWith(".backup.zip", result.FilePath);
                // The archive is opened read-only, and Assert.Single fails if anything besides the
                // dump is packed into it.
                using (var zip = ZipFile.OpenRead(result.FilePath))
                    Assert.EndsWith(".backup", Assert.Single(zip.Entries).Name);
                // The retention test shows dumps land in BackupPath/<database> by default, so a
                // missing folder means the second database was never dumped.
                Assert.False(Directory.Exists(Path.Combine(env.Configuration.BackupPath, second)));
            }
        }

        /// <summary>
        /// Three old zips for days 1 to 3, plus the new dump, exceed KeepBackupsCount = 2.
        /// Retention must therefore delete days 1 and 2 and keep day 3 together with the fresh
        /// file.
        /// </summary>
        [Fact]
        public void RetentionKeepsTheNewestKeepBackupsCountFiles()
        {
            using (var env = new TestEnvironment())
            {
                string db = env.CreateDatabase("db");
                env.Configuration.SelectedDatabases.Add(db);
                env.Configuration.KeepBackupsCount = 2;
                string folder = Directory.CreateDirectory(Path.Combine(env.Configuration.BackupPath, db)).FullName;
                for (int day = 1; day <= 3; day++)
                {
                    string old = Path.Combine(folder, $"{db}_2020-01-0{day}_03-00-00.backup.zip");
                    File.WriteAllText(old, "old");
                    // Each last-write time matches the time in the file name, so the expected
                    // survivors are the same whether retention orders files by name or by
                    // timestamp.
                    File.SetLastWriteTime(old, new DateTime(2020, 1, day, 3, 0, 0));
                }

                var run = new BackupManager(env.Configuration).PerformBackupWithReport();

                // Sorting by name puts the day-3 file first, and the expected array assumes the
                // new dump's name sorts after it.
                var kept = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToList();
                Assert.Equal(new[] { $"{db}_2020-01-03_03-00-00.backup.zip", Path.GetFileName(run.Results[0].FilePath) }, kept);
            }
        }

        /// <summary>
        /// With SeparateDbFolders off, every dump shares BackupPath, so a file for a database named
        /// "&lt;db&gt;_other" also starts with "&lt;db&gt;_". Retention with KeepBackupsCount = 1
        /// must still leave that file alone and keep the new dump of db.
        /// </summary>
        [Fact]
        public void RetentionInASharedFolderLeavesTheDumpsOfADatabaseNamedWithAnUnderscoreSuffix()
        {
            using (var env = new TestEnvironment())
            {
                string db = env.CreateDatabase("db");
                env.Configuration.SelectedDatabases.Add(db);
                env.Configuration.SeparateDbFolders = false;
                env.Configuration.KeepBackupsCount = 1;
                string other = Path.Combine(Directory.CreateDirectory(env.Configuration.BackupPath).FullName, $"{db}_other_2020-01-01_03-00-00.backup.zip");
                File.WriteAllText(other, "other");

                var run = new BackupManager(env.Configuration).PerformBackupWithReport();

                Assert.True(run.Success);
                Assert.True(File.Exists(other));
                Assert.True(File.Exists(run.Results[0].FilePath));
            }
        }

        /// <summary>
        /// A name that no database has (the unique Prefix keeps it apart from real ones) fails the
        /// whole run. It yields one failed result whose Error must contain "does not exist".
        /// </summary>
        [Fact]
        public void MissingDatabaseFailsWithItsError()
        {
            using (var env = new TestEnvironment())
            {
                env.Configuration.SelectedDatabases.Add(env.Prefix + "missing");

                var run = new BackupManager(env.Configuration).PerformBackupWithReport();

                Assert.False(run.Success);
                var result = Assert.Single(run.Results);
                Assert.False(result.Success);
                Assert.Contains("does not exist", result.Error);
            }
        }
    }
}
