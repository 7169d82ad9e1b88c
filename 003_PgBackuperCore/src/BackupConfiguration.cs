/*
 * Holds connection, backup, Telegram, license and log settings, with working defaults set in the
 * constructor. BackupManager builds its PostgreSQL helper from the server fields and uses the
 * backup fields to decide which databases to dump, where files go, whether they are zipped and how
 * many are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PgBackuperCore
{
    public class BackupConfiguration
    {
        public BackupConfiguration()
        {
            ServerHost = "localhost";
            ServerPort = 5432;
            Username = "";
            Password = "";
            PostgreSqlBinPath = "";
            BackupTime = "03:00";
            SelectedDatabases = new List<string>();
            // BackupManager keeps the newest N dumps per database that match the current extension
            // and deletes the rest, so with 10 the eleventh-newest is removed.
            KeepBackupsCount = 10;
            SeparateDbFolders = true;
            // When on, each dump becomes name.backup.zip and the plain .backup file is deleted.
            ArchiveBackupFiles = true;
            AutoStartTray = false;
            TelegramEnabled = false;
            TelegramBotToken = "";
            TelegramChatId = "";
            TelegramChatIds = "";
            TelegramApiHost = "https://api.telegram.org";
            TelegramNotifyTime = "";
            TelegramSendImmediately = true;
            TelegramNotifyDatabases = new List<string>();
            TelegramLocation = "";
            LicenseKey = "";
            // BackupManager also writes backup_log.txt into this folder.
            BackupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PostgreSqlBackupZ", "backups");
            LogRotationEnabled = true;
            MaxLogSizeMB = 10;
        }

        public string ServerHost { get; set; }
        public int ServerPort { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string PostgreSqlBinPath { get; set; }
        /// <summary>
        /// An empty list makes a run succeed with no results.
        /// </summary>
        public List<string> SelectedDatabases { get; set; }
        public string BackupPath { get; set; }
        public string BackupTime { get; set; }
        public int KeepBackupsCount { get; set; }
        public bool SeparateDbFolders { get; set; }
        public bool ArchiveBackupFiles { get; set; }
        public bool AutoStartTray { get; set; }
        public bool TelegramEnabled { get; set; }
        public string TelegramBotToken { get; set; }
        public string TelegramChatId { get; set; }
        public string TelegramChatIds { get; set; }
        public string TelegramApiHost { get; set; }
        public string TelegramNotifyTime { get; set; }
        public bool TelegramSendImmediately { get; set; }
        public List<string> TelegramNotifyDatabases { get; set; }
        public string TelegramLocation { get; set; }
        public string LicenseKey { get; set; }

        // Log rotation settings
        public bool LogRotationEnabled { get; set; }
        public long MaxLogSizeMB { get; set; }
    }
}
