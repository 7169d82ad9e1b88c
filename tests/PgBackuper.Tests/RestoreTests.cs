/*
 * Checks the restore path and the point-in-time recovery helpers. RestoreTests dumps a database
 * made by TestEnvironment and restores it under a new name through PostgreSQLHelper. It then
 * confirms that a zip input, and a bin folder without pg_restore, both throw while the copy keeps
 * its row. PitrTests needs no server: each test builds PGDATA-shaped folders, marked by
 * PG_VERSION, in its own temp folder. It then calls PitrRecoveryPointScanner, PitrRecoveryWriter,
 * BaseBackupArchiveHelper and PhysicalBackupPathHelper directly on the file system.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PgBackuperCore;
using Xunit;

namespace PgBackuper.Tests
{
    public class RestoreTests
    {
        /// <summary>
        /// The copy is queried after each refused attempt. If a restore dropped the target before
        /// failing, psql would exit non-zero and the Psql helper's assertion would fail.
        /// </summary>
        [Fact]
        public void DumpRestoresUnderANewNameAndAZipIsRefusedBeforeTheTargetIsDropped()
        {
            using (var env = new TestEnvironment())
            {
                string source = env.CreateDatabase("source");
                string dump = Path.Combine(env.Folder, "source.backup");
                env.Helper.BackupDatabase(source, dump);

                env.Helper.RestoreDatabase(env.Prefix + "copy", dump);

                Assert.Equal("row1", env.Psql(env.Prefix + "copy", "SELECT v FROM t"));
                string zip = Path.Combine(env.Folder, "source.backup.zip");
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                    archive.CreateEntryFromFile(dump, "source.backup");
                // Assert.Throws matches the exact type, so RestoreDatabase must throw
                // System.Exception itself here, not a subclass.
                Assert.Throws<Exception>(() => env.Helper.RestoreDatabase(env.Prefix + "copy", zip));
                Assert.Equal("row1", env.Psql(env.Prefix + "copy", "SELECT v FROM t"));

                // A bin folder without pg_restore leaves the target as it was.
                string bin = Directory.CreateDirectory(Path.Combine(env.Folder, "bin")).FullName;
                // Only psql is copied, so a helper built over this folder can reach the server but
                // has no pg_restore to run.
                File.Copy(Path.Combine(env.Configuration.PostgreSqlBinPath, "psql.exe"), Path.Combine(bin, "psql.exe"));
                var noRestore = new PostgreSQLHelper(env.Configuration.ServerHost, env.Configuration.ServerPort, env.Configuration.Username, env.Configuration.Password, bin);
                Assert.Throws<Exception>(() => noRestore.RestoreDatabase(env.Prefix + "copy", dump));
                Assert.Equal("row1", env.Psql(env.Prefix + "copy", "SELECT v FROM t"));
            }
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets a
    /// unique temp folder that is deleted with everything written into it.
    /// </summary>
    public class PitrTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pgbackuper-tests", Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Creates a named subfolder holding PG_VERSION, the file the last test shows
        /// ResolvePgDataDirectory requires.
        /// </summary>
        private string MakePgData(string name)
        {
            string pgdata = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
            File.WriteAllText(Path.Combine(pgdata, "PG_VERSION"), "15\n");
            return pgdata;
        }

        /// <summary>
        /// Scan receives the root folder and the WAL folder. The label sits in the "base"
        /// subfolder, so the scan must look below the root. The expected order is: the history
        /// file's START TIME (9:00), backup_label's START TIME (10:00), the history STOP TIME
        /// written with +00 (10:05), then an untimed point for the segments. DateTime equality
        /// ignores Kind, so only the clock values are pinned. The segments are written out of
        /// order, yet the description must name the lowest (…01) and the highest (…03).
        /// </summary>
        [Fact]
        public void ScanFindsLabelAndHistoryTimesInOrderThenTheSegmentRange()
        {
            string pgdata = MakePgData("base");
            File.WriteAllText(Path.Combine(pgdata, "backup_label"),
                "START WAL LOCATION: 0/2000028 (file 000000010000000000000002)\nSTART TIME: 2026-03-01 10:00:00 UTC\nLABEL: base\n");
            string wal = Directory.CreateDirectory(Path.Combine(_folder, "wal")).FullName;
            foreach (string segment in new[] { "000000010000000000000003", "000000010000000000000001", "000000010000000000000002" })
                File.WriteAllText(Path.Combine(wal, segment), "");
            File.WriteAllText(Path.Combine(wal, "000000010000000000000002.00000028.backup"),
                "START TIME: 2026-03-01 09:00:00 UTC\nLABEL: base\nSTOP TIME: 2026-03-01 10:05:00 +00\n");

            var points = PitrRecoveryPointScanner.Scan(_folder, wal);

            Assert.Equal(new DateTime?[] { new DateTime(2026, 3, 1, 9, 0, 0), new DateTime(2026, 3, 1, 10, 0, 0), new DateTime(2026, 3, 1, 10, 5, 0), null },
                points.Select(p => p.InstantUtc));
            Assert.Equal(Path.Combine(pgdata, "backup_label"), points[1].SourcePath);
            Assert.Contains("000000010000000000000001", points[3].Description);
            Assert.Contains("000000010000000000000003", points[3].Description);
        }

        /// <summary>
        /// The first call gets a WAL path containing a single quote and must throw before anything
        /// changes: postgresql.conf stays identical, recovery.conf stays and no recovery.signal
        /// appears. The second call uses a folder whose name holds a space and ends with a slash.
        /// It must keep the first two lines, end the file with four recovery settings, create
        /// recovery.signal and delete recovery.conf.
        /// </summary>
        [Fact]
        public void PrepareReplacesRecoveryLinesAndRefusesAQuotedWalPathFirst()
        {
            string pgdata = MakePgData("data");
            string conf = Path.Combine(pgdata, "postgresql.conf");
            File.WriteAllLines(conf, new[] { "port = 5433", "# restore_command = 'old comment'", "restore_command = 'cp /old/%f %p'", "Recovery_Target_Time = '2020-01-01'" });
            File.WriteAllText(Path.Combine(pgdata, "recovery.conf"), "old");
            string[] before = File.ReadAllLines(conf);

            Assert.Throws<Exception>(() => PitrRecoveryWriter.PreparePointInTimeRecovery(pgdata, Path.Combine(_folder, "o'wal"), DateTime.Now));
            Assert.Equal(before, File.ReadAllLines(conf));
            Assert.True(File.Exists(Path.Combine(pgdata, "recovery.conf")));
            Assert.False(File.Exists(Path.Combine(pgdata, "recovery.signal")));

            string wal = Directory.CreateDirectory(Path.Combine(_folder, "wal archive")).FullName;
            PitrRecoveryWriter.PreparePointInTimeRecovery(pgdata, wal + "/", new DateTime(2026, 3, 1, 10, 3, 0));

            var lines = File.ReadAllLines(conf);
            // The first byte must be 'p' from "port", so the file must be written without a UTF-8
            // byte order mark.
            Assert.Equal((byte)'p', File.ReadAllBytes(conf)[0]);
            Assert.Equal(new[] { "port = 5433", "# restore_command = 'old comment'" }, lines.Take(2));
            // The command copies a segment from the folder whose name holds a space.
            File.WriteAllText(Path.Combine(wal, "000000010000000000000001"), "segment");
            // Strips the restore_command = '…' wrapper and substitutes %f and %p the way
            // PostgreSQL expands them, which leaves a cp command with double-quoted paths.
            string command = lines[3].Substring("restore_command = '".Length).TrimEnd('\'').Replace("%f", "000000010000000000000001").Replace("%p", Path.Combine(pgdata, "RECOVERYXLOG"));
            // Runs through /bin/sh, so this step needs a Unix-style shell. The copy succeeds only
            // if the double quotes keep the space in the folder name intact.
            using (var shell = System.Diagnostics.Process.Start("/bin/sh", "-c '" + command + "'"))
                shell.WaitForExit();
            Assert.Equal("segment", File.ReadAllText(Path.Combine(pgdata, "RECOVERYXLOG")));
            // The expected command shows the trailing slash trimmed: the folder is followed by a
            // single "/" before %f.
            Assert.Equal(new[]
            {
                $"restore_command = 'cp \"{wal}/%f\" \"%p\"'",
                "recovery_target_time = '2026-03-01T10:03:00'",
                "recovery_target_timeline = 'latest'",
                "recovery_target_action = 'promote'",
            }, lines.Skip(3));
            Assert.True(File.Exists(Path.Combine(pgdata, "recovery.signal")));
            Assert.False(File.Exists(Path.Combine(pgdata, "recovery.conf")));
        }

        /// <summary>
        /// MaybeArchiveDirectory with true zips the folder into a sibling .zip and removes the
        /// folder. The trailing separator must not alter the zip name, which stays
        /// "&lt;folder&gt;.zip". ResolvePgDataDirectory then unpacks the zip back to that same path
        /// and returns it. An archived folder with postgresql.conf but no PG_VERSION must be
        /// refused.
        /// </summary>
        [Fact]
        public void ResolveUnpacksAnArchivedPgDataAndRefusesOneWithoutPgVersion()
        {
            string pgdata = MakePgData("copy");
            File.WriteAllText(Path.Combine(pgdata, "postgresql.conf"), "port = 5433");
            string zip = BaseBackupArchiveHelper.MaybeArchiveDirectory(pgdata + Path.DirectorySeparatorChar, true);
            Assert.Equal(pgdata + ".zip", zip);
            Assert.False(Directory.Exists(pgdata));

            Assert.Equal(pgdata, PhysicalBackupPathHelper.ResolvePgDataDirectory(zip));
            Assert.Equal("port = 5433", File.ReadAllText(Path.Combine(pgdata, "postgresql.conf")));

            string empty = Directory.CreateDirectory(Path.Combine(_folder, "empty")).FullName;
            File.WriteAllText(Path.Combine(empty, "postgresql.conf"), "");
            Assert.Throws<Exception>(() => PhysicalBackupPathHelper.ResolvePgDataDirectory(BaseBackupArchiveHelper.MaybeArchiveDirectory(empty, true)));
        }
    }
}
