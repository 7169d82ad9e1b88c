using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.IO.Compression;
using System.Xml.Serialization;

namespace PgBackuperCore
{
    /// <summary>
    /// Structured result of a single database backup attempt.
    /// </summary>
    [Serializable]
    public class BackupResult
    {
        [XmlElement] public string? Database { get; set; }
        [XmlElement] public bool Success { get; set; }
        [XmlElement] public string? FilePath { get; set; }
        [XmlElement] public string? Error { get; set; }
        [XmlElement] public DateTime Timestamp { get; set; }
        [XmlElement] public long? CurrentFileSize { get; set; } // Size of current backup file in bytes
        [XmlElement] public long? PreviousFileSize { get; set; } // Size of previous backup file in bytes
        [XmlElement] public bool SizeWarning { get; set; } // True if size decreased notably
    }

    /// <summary>
    /// Aggregated result for a backup run (single or many databases).
    /// </summary>
    [Serializable]
    public class BackupRunResult
    {
        [XmlElement] public bool Success { get; set; }
        [XmlElement] public List<BackupResult>? Results { get; set; }
    }
    public class BackupManager
    {
        private const long MaxLogSizeBytes = 5 * 1024 * 1024; // 5 MB threshold
        /// <summary>
        /// Matches the yyyy-MM-dd_HH-mm-ss stamp after "name_" in a dump's file name, so that a
        /// database called name_other sharing the folder is not taken for this one.
        /// </summary>
        private const string TimestampPattern = "????-??-??_??-??-??";
        private readonly BackupConfiguration config;
        private readonly PostgreSQLHelper pgHelper;

        public BackupManager(BackupConfiguration config)
        {
            this.config = config;
            this.pgHelper = new PostgreSQLHelper(
                config.ServerHost,
                config.ServerPort,
                config.Username,
                config.Password,
                config.PostgreSqlBinPath);
        }

        public void PerformBackup()
        {
            PerformBackupWithResult();
        }

        /// <summary>
        /// Performs backup and returns whether it succeeded. Throws on hard failures.
        /// </summary>
        public bool PerformBackupWithResult()
        {
            var run = PerformBackupWithReport();
            return run.Success;
        }

        /// <summary>
        /// Performs backup and returns aggregated results, including per-database file paths.
        /// </summary>
        public BackupRunResult PerformBackupWithReport(IEnumerable<string>? databasesOverride = null)
        {
            // A database that fails is recorded and the loop goes on to the next one; overall
            // Success is false if any database failed.
            bool anyFailure = false;
            var results = new List<BackupResult>();

            // A non-empty override replaces the configured list; a null or empty override falls
            // back to SelectedDatabases.
            var databases =
                (databasesOverride != null && databasesOverride.Any())
                    ? databasesOverride.ToList()
                    : (config.SelectedDatabases ?? new List<string>());
            if (databases.Count == 0)
            {
                Log("No databases selected.");
                // Having no databases or no backup path counts as success with an empty result
                // list.
                return new BackupRunResult { Success = true, Results = results };
            }

            if (string.IsNullOrEmpty(config.BackupPath))
            {
                Log("Backup path is not configured.");
                return new BackupRunResult { Success = true, Results = results };
            }

            // Ensure backup directory exists
            if (!Directory.Exists(config.BackupPath))
            {
                Directory.CreateDirectory(config.BackupPath);
            }

            // Check license status - unregistered users can only backup 1 database
            bool isRegistered = LicenseValidator.IsRegistered(config);
            var effectiveDatabases = databases;

            if (!isRegistered && effectiveDatabases.Count > 1)
            {
                // Without a valid registration only the first database in list order is backed up.
                Log("Nullified Mode: Only backing up first database");
                effectiveDatabases = effectiveDatabases.Take(1).ToList();
            }

            foreach (var dbName in effectiveDatabases)
            {
                var result = new BackupResult
                {
                    Database = dbName,
                    Timestamp = DateTime.Now
                };

                try
                {
                    string currentTime = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    string fileName = $"{dbName}_{currentTime}.backup";

                    // With SeparateDbFolders the file sits in a per-database subfolder, e.g.
                    // BackupPath\sales\sales_2024-05-01_03-00-00.backup; otherwise it sits
                    // directly in BackupPath.
                    string filePath = config.SeparateDbFolders
                        ? Path.Combine(config.BackupPath, dbName, fileName)
                        : Path.Combine(config.BackupPath, fileName);

                    result.FilePath = filePath;

                    string? actualBackupDir = Path.GetDirectoryName(filePath);

                    // Pre-flight check: Only check if directory already exists (fast)
                    // Skip pre-check for new directories to avoid blocking
                    if (Directory.Exists(actualBackupDir!))
                    {
                        if (!HasSufficientDiskSpace(dbName, actualBackupDir!))
                        {
                            anyFailure = true;
                            result.Success = false;
                            result.Error = "Insufficient disk space";
                            Log($"✗ Insufficient disk space for {dbName}. Skipping backup to {actualBackupDir}.");
                            continue;
                        }
                    }
                    else
                    {
                        // Attempt to create directory - if it fails, disk probably full
                        Directory.CreateDirectory(actualBackupDir!);
                    }

                    Log($"→ Starting backup for database: {dbName}");
                    pgHelper.BackupDatabase(dbName, filePath);
                    Log($"✓ Database {dbName} backed up successfully to {filePath}");
                    result.Success = true;

                    // Optional archiving to .zip when backup is small
                    if (config.ArchiveBackupFiles)
                    {
                        filePath = MaybeArchiveBackupFile(filePath);
                        result.FilePath = filePath;
                    }

                    // Check backup size and compare with previous version
                    CheckBackupSize(dbName, filePath, result);

                    // Retention runs after the size check, so the previous dump is still on disk
                    // when sizes are compared. The folder used here must match the one the file
                    // was written to.
                    ManageBackupRetention(dbName, config.SeparateDbFolders ? actualBackupDir! : config.BackupPath);
                }
                catch (Exception dbEx)
                {
                    anyFailure = true;
                    Log($"✗ Error backing up {dbName}: {dbEx.Message}");
                    result.Success = false;
                    result.Error = dbEx.Message;
                }
                finally
                {
                    // Every attempted database, including skipped or failed ones, adds exactly one
                    // result.
                    results.Add(result);
                }
            }

            return new BackupRunResult { Success = !anyFailure, Results = results };
        }

        private void CheckBackupSize(string dbName, string? currentFilePath, BackupResult result)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(currentFilePath) || result == null) return;

                // This method never throws: any error leaves the size fields as they were.
                var currentFile = new FileInfo(currentFilePath!);
                if (!currentFile.Exists) return;

                result.CurrentFileSize = currentFile.Length;

                // Get previous backup file (before retention policy deletes it)
                string searchDir = config.SeparateDbFolders
                    ? Path.GetDirectoryName(currentFilePath!)!
                    : config.BackupPath;

                if (string.IsNullOrWhiteSpace(searchDir) || !Directory.Exists(searchDir)) return;

                // The extension comes from the written file, so a failed zip still matches .backup
                // files. Path.GetExtension returns only ".zip" for an archive, hence the '*' before
                // it for the ".backup" in between.
                string pattern = $"{dbName}_{TimestampPattern}*{GetBackupFileExtension(currentFilePath)}";
                var previousFile = Directory.GetFiles(searchDir, pattern)
                    .Select(f => new FileInfo(f))
                    .Where(f => f.Exists && !string.Equals(f.FullName, currentFile.FullName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(f => f.CreationTimeUtc)
                    .FirstOrDefault();

                if (previousFile == null) return; // First backup

                result.PreviousFileSize = previousFile.Length;

                if (result.CurrentFileSize.HasValue && result.PreviousFileSize.HasValue)
                {
                    long sizeDiff = result.PreviousFileSize.Value - result.CurrentFileSize.Value;
                    // A warning is raised only for a drop of at least 2 MB, e.g. 10 MB previous
                    // and 7.5 MB current; growth or a smaller drop gives no warning.
                    result.SizeWarning = sizeDiff >= 2 * 1024 * 1024;
                }
            }
            catch
            {
                // Silently ignore size check errors
            }
        }

        private void ManageBackupRetention(string dbName, string backupDirectory)
        {
            try
            {
                // With no path given, the extension follows the current ArchiveBackupFiles
                // setting, so files written under the other setting are not counted or deleted
                // here.
                string extension = GetBackupFileExtension();
                string pattern = $"{dbName}_{TimestampPattern}{extension}";

                var backupFiles = Directory.GetFiles(backupDirectory, pattern)
                    .Select(f => new FileInfo(f))
                    .OrderByDescending(f => f.CreationTime)
                    .ToList();

                // The newest KeepBackupsCount files by creation time are kept and the rest are
                // deleted. A count of zero or less deletes every match, including the dump just
                // written.
                if (backupFiles.Count > config.KeepBackupsCount)
                {
                    var filesToDelete = backupFiles.Skip(config.KeepBackupsCount);

                    foreach (var file in filesToDelete)
                    {
                        try
                        {
                            file.Delete();
                            Log($"Deleted old backup: {file.Name}");
                        }
                        catch (Exception deleteEx)
                        {
                            Log($"✗ Could not delete old backup {file.Name}: {deleteEx.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Error managing backup retention: {ex.Message}");
            }
        }

        private void Log(string message)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}";

                foreach (var path in EnumerateLogFilePaths())
                {
                    try
                    {
                        var dir = Path.GetDirectoryName(path);
                        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir!);
                        RotateLogFileIfNeeded(path);
                        File.AppendAllText(path, logMessage);
                        // The first path that accepts the write wins, so each message is written
                        // at most once.
                        break;
                    }
                    catch
                    {
                        // Try next candidate path
                    }
                }
            }
            catch
            {
                // Silently ignore logging errors to prevent backup process interruption
            }
        }

        /// <summary>
        /// Checks if there's sufficient disk space for backup with safety margin.
        /// </summary>
        /// <param name="dbName">Database name for log clarity.</param>
        /// <param name="backupDirectory">Directory where backup will be stored.</param>
        /// <returns>True if sufficient space available; otherwise false.</returns>
        private bool HasSufficientDiskSpace(string dbName, string backupDirectory)
        {
            try
            {
                // A missing folder or a first backup has no reference size, so the check passes.
                if (string.IsNullOrWhiteSpace(backupDirectory) || !Directory.Exists(backupDirectory))
                {
                    return true; // Will be checked after directory creation
                }

                // Get size of previous backup as reference
                FileInfo? previousFile = GetMostRecentBackupFile(dbName, backupDirectory);
                if (previousFile == null)
                {
                    return true; // First backup, no reference size
                }

                // Add 10% safety margin
                long estimatedSpaceNeeded = (long)Math.Ceiling(previousFile.Length * 1.1);

                // Get available space on drive
                long availableSpace = GetAvailableDiskSpace(backupDirectory);

                // Zero means the free space could not be read, so the backup proceeds rather than
                // being blocked.
                if (availableSpace <= 0)
                {
                    // Could not determine available space, proceed anyway
                    return true;
                }

                return availableSpace >= estimatedSpaceNeeded;
            }
            catch
            {
                // On any error, proceed with backup (fail-open principle)
                return true;
            }
        }

        /// <summary>
        /// Gets the most recent backup file for a given database.
        /// </summary>
        private FileInfo? GetMostRecentBackupFile(string dbName, string backupDirectory)
        {
            try
            {
                var backupFiles = new List<FileInfo>();

                // Check for unarchived backup files
                string backupPattern = $"{dbName}_{TimestampPattern}.backup";
                backupFiles.AddRange(Directory.GetFiles(backupDirectory, backupPattern)
                    .Select(f => new FileInfo(f)));

                // Check for archived backup files
                string archivePattern = $"{dbName}_{TimestampPattern}.backup.zip";
                backupFiles.AddRange(Directory.GetFiles(backupDirectory, archivePattern)
                    .Select(f => new FileInfo(f)));

                // Creation time decides which file is newest, not the timestamp in the file name.
                return backupFiles
                    .Where(f => f.Exists)
                    .OrderByDescending(f => f.CreationTimeUtc)
                    .FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets available disk space for the drive containing the specified path.
        /// </summary>
        private long GetAvailableDiskSpace(string path)
        {
            try
            {
                string? rootPath = Path.GetPathRoot(Path.GetFullPath(path));
                if (string.IsNullOrWhiteSpace(rootPath))
                {
                    return 0;
                }

                var driveInfo = new DriveInfo(rootPath);
                return driveInfo.AvailableFreeSpace;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The returned extension includes its leading dot, as the search patterns expect.
        /// </summary>
        private string GetBackupFileExtension(string? path = null)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                string extension = Path.GetExtension(path);
                if (!string.IsNullOrWhiteSpace(extension))
                {
                    return extension;
                }
            }

            return config.ArchiveBackupFiles ? ".backup.zip" : ".backup";
        }

        private string MaybeArchiveBackupFile(string? filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return filePath!;
            }

            // ChangeExtension replaces ".backup", giving name.backup.zip. Any archive left from an
            // earlier attempt is removed first, because Create mode will not open an existing
            // file.
            string archivePath = Path.ChangeExtension(filePath, ".backup.zip");

            try
            {
                if (File.Exists(archivePath))
                {
                    File.Delete(archivePath);
                }

                using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath), CompressionLevel.Optimal);
                }

                // The uncompressed dump is deleted only after the archive has been fully written
                // and closed; if zipping fails, the original file is kept and its path is
                // returned.
                File.Delete(filePath);
                Log($"Archived backup file to {archivePath}");
                return archivePath;
            }
            catch (Exception ex)
            {
                Log($"Failed to archive backup file {filePath}: {ex.Message}");
                return filePath!;
            }
        }

        private IEnumerable<string> EnumerateLogFilePaths()
        {
            // With no backup path configured there is no log location and messages are dropped.
            if (!string.IsNullOrWhiteSpace(config.BackupPath))
            {
                string backupPath = config.BackupPath;
                if (!Path.IsPathRooted(backupPath))
                {
                    backupPath = Path.GetFullPath(backupPath);
                }

                yield return Path.Combine(backupPath, "backup_log.txt");
            }
        }

        /// <summary>
        /// Rotates diagnostic log file when it exceeds threshold to prevent unbounded log growth.
        /// </summary>
        /// <param name="logPath">Path to the log file.</param>
        private static void RotateLogFileIfNeeded(string logPath)
        {
            try
            {
                if (File.Exists(logPath))
                {
                    var fileInfo = new FileInfo(logPath);
                    if (fileInfo.Length >= MaxLogSizeBytes)
                    {
                        // Only one rotated copy is kept: backup_log.txt becomes
                        // backup_log.old.txt, replacing any earlier copy. This uses the fixed 5 MB
                        // limit, not MaxLogSizeMB.
                        string rotatedPath = Path.ChangeExtension(logPath, ".old.txt");
                        if (File.Exists(rotatedPath))
                        {
                            File.Delete(rotatedPath);
                        }
                        File.Move(logPath, rotatedPath);
                    }
                }
            }
            catch
            {
                // Silently ignore rotation errors
            }
        }
    }
}
