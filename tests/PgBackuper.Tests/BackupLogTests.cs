/*
 * Checks that backup log rotation moves an oversize log aside only when rotation is switched on.
 * It adds entries under a zero-megabyte limit, first with rotation off and then on.
 */
using System;
using System.IO;
using System.Linq;
using PgBackuperCore;
using Xunit;

namespace PgBackuper.Tests
{
    public class BackupLogTests
    {
        [Fact]
        public void LogPastMaxSizeIsMovedAsideOnlyWhenRotationIsOn()
        {
            using (var env = new TestEnvironment())
            {
                string oldCopy = Path.Combine(ConfigurationManager.ConfigurationFolder, "backup_log.old.xml");
                // Clears any earlier copy, so the final Exists check proves that this run rotated
                // the log.
                File.Delete(oldCopy);
                // A zero limit makes any existing log count as oversize, so only the rotation
                // switch decides. AddLogEntry rereads the settings file on each call.
                env.Configuration.MaxLogSizeMB = 0;
                env.Configuration.LogRotationEnabled = false;
                env.Save();
                BackupLogManager.AddLogEntry(new BackupLogEntry { DatabaseName = "a" });
                BackupLogManager.AddLogEntry(new BackupLogEntry { DatabaseName = "b" });
                Assert.Equal(new[] { "a", "b" }, BackupLogManager.LoadLogEntries().Select(e => e.DatabaseName));

                env.Configuration.LogRotationEnabled = true;
                env.Save();
                // The log holding a and b exceeds 0 bytes, so it moves to the old copy before c is
                // added. The new log then holds c alone.
                BackupLogManager.AddLogEntry(new BackupLogEntry { DatabaseName = "c" });

                Assert.Equal(new[] { "c" }, BackupLogManager.LoadLogEntries().Select(e => e.DatabaseName));
                Assert.True(File.Exists(oldCopy));
                File.Delete(oldCopy);
            }
        }
    }
}
