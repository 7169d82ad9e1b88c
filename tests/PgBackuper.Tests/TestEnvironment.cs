/*
 * Gives each test a private temp folder, a unique database-name prefix and a BackupConfiguration
 * for the local server and the repository's stubs/pgbin tools. The configuration is saved through
 * ConfigurationManager, so code that loads the saved settings sees the same values. Construction
 * deletes backup_log.xml in the configuration folder so log entries from earlier tests do not
 * carry over. Dispose drops every database whose name starts with the prefix and then deletes the
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using PgBackuperCore;
using Xunit;

// The tests share the settings and log files of ConfigurationManager, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PgBackuper.Tests
{
    /// <summary>
    /// Settings for the local PostgreSQL (postgres/postgres, or PGPASSWORD) with the pg tools of
    /// stubs/pgbin, a fresh backup folder, and databases made and dropped for one test.
    /// </summary>
    internal sealed class TestEnvironment : IDisposable
    {
        /// <summary>
        /// Computed once per test process by climbing up from the folder of the test binaries.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pgbackuper-tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Eight hex digits between "t" and "_", for example t1a2b3c4d_. Dispose matches this
        /// prefix with LIKE to find the databases made by this test.
        /// </summary>
        public readonly string Prefix = "t" + Guid.NewGuid().ToString("N").Substring(0, 8) + "_";
        public readonly BackupConfiguration Configuration;
        public readonly PostgreSQLHelper Helper;

        public TestEnvironment()
        {
            Directory.CreateDirectory(Folder);
            // File.Delete does nothing when the log file is absent.
            File.Delete(Path.Combine(ConfigurationManager.ConfigurationFolder, "backup_log.xml"));
            Configuration = new BackupConfiguration
            {
                ServerHost = "127.0.0.1",
                Username = "postgres",
                Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres",
                PostgreSqlBinPath = Path.Combine(RepoRoot, "stubs", "pgbin"),
                BackupPath = Path.Combine(Folder, "backups"),
            };
            Helper = new PostgreSQLHelper(Configuration.ServerHost, Configuration.ServerPort, Configuration.Username, Configuration.Password, Configuration.PostgreSqlBinPath);
            // Saved right away; tests that change Configuration afterwards must call Save again
            // for the service or the tray form to see the change.
            ConfigurationManager.SaveConfiguration(Configuration);
        }

        public void Save() => ConfigurationManager.SaveConfiguration(Configuration);

        /// <summary>Makes a database with one table t holding one row, and returns its name.</summary>
        public string CreateDatabase(string name)
        {
            string database = Prefix + name;
            Helper.CreateDatabase(database);
            Psql(database, "CREATE TABLE t (v text); INSERT INTO t VALUES ('row1');");
            return database;
        }

        /// <summary>
        /// Runs one SQL command as postgres with -t -A, so the output is bare rows, one per line.
        /// ON_ERROR_STOP makes failing SQL exit non-zero, which fails the calling test. The SQL is
        /// wrapped in double quotes on the command line, so it must not contain any itself.
        /// </summary>
        public string Psql(string database, string sql)
        {
            var info = new ProcessStartInfo(Path.Combine(Configuration.PostgreSqlBinPath, "psql.exe"),
                $"-h {Configuration.ServerHost} -U postgres -d {database} -t -A -v ON_ERROR_STOP=1 -c \"{sql}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["PGPASSWORD"] = Configuration.Password;
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output.Trim();
            }
        }

        public void Dispose()
        {
            // Matching by prefix also catches databases created under other prefixed names, such
            // as a restored copy. The empty string left when no row comes back is skipped.
            foreach (string database in Psql("postgres", $"SELECT datname FROM pg_database WHERE datname LIKE '{Prefix}%'").Split('\n'))
            {
                if (database.Length > 0)
                    Helper.DropDatabase(database);
            }
            Directory.Delete(Folder, true);
        }

        private static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent folders until one holds stubs/pgbin. TrimEnd removes BaseDirectory's
            // trailing separator, so GetDirectoryName moves up a level instead of only stripping
            // that separator. At the root GetDirectoryName returns null, and Path.Combine then
            // throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "pgbin")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }
}
