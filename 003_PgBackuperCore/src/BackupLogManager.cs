using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PgBackuperCore
{
    /// <summary>
    /// Keeps the service's record of every database of every backup run in one XML file next to
    /// the settings. The minute timer and a manual run may write at once, so every access is
    /// taken under one lock.
    /// </summary>
    public static class BackupLogManager
    {
        private static readonly object SyncRoot = new object();
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<BackupLogEntry>));

        private static string LogFilePath => Path.Combine(ConfigurationManager.ConfigurationFolder, "backup_log.xml");

        public static List<BackupLogEntry> LoadLogEntries()
        {
            lock (SyncRoot)
            {
                if (!File.Exists(LogFilePath))
                {
                    return new List<BackupLogEntry>();
                }

                using (var stream = File.OpenRead(LogFilePath))
                {
                    return (List<BackupLogEntry>)Serializer.Deserialize(stream);
                }
            }
        }

        public static void AddLogEntry(BackupLogEntry entry)
        {
            lock (SyncRoot)
            {
                RotateLogFileIfNeeded(ConfigurationManager.LoadConfiguration());
                var entries = LoadLogEntries();
                entries.Add(entry);
                Save(entries);
            }
        }

        /// <summary>
        /// Marks every entry of the run sent; error is null when the send worked.
        /// </summary>
        public static void MarkNotificationSent(DateTime scheduledAt, string error)
        {
            lock (SyncRoot)
            {
                var entries = LoadLogEntries();
                foreach (var entry in entries.FindAll(e => e.BackupScheduledAt == scheduledAt))
                {
                    entry.NotificationSent = true;
                    entry.NotificationError = error;
                }
                Save(entries);
            }
        }

        private static void Save(List<BackupLogEntry> entries)
        {
            Directory.CreateDirectory(ConfigurationManager.ConfigurationFolder);
            using (var stream = File.Create(LogFilePath))
            {
                Serializer.Serialize(stream, entries);
            }
        }

        /// <summary>
        /// Only one old copy is kept: backup_log.xml becomes backup_log.old.xml, replacing any
        /// earlier copy.
        /// </summary>
        private static void RotateLogFileIfNeeded(BackupConfiguration configuration)
        {
            if (!configuration.LogRotationEnabled || !File.Exists(LogFilePath) ||
                new FileInfo(LogFilePath).Length <= configuration.MaxLogSizeMB * 1024 * 1024)
            {
                return;
            }

            string rotatedPath = Path.ChangeExtension(LogFilePath, ".old.xml");
            if (File.Exists(rotatedPath))
            {
                File.Delete(rotatedPath);
            }
            File.Move(LogFilePath, rotatedPath);
        }
    }
}
