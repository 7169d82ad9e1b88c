using System;

namespace PgBackuperCore
{
    /// <summary>
    /// One database of one backup run, as the service records it.
    /// </summary>
    [Serializable]
    public class BackupLogEntry
    {
        /// <summary>
        /// Key shared by every entry of one run.
        /// </summary>
        public DateTime BackupScheduledAt { get; set; }
        public string DatabaseName { get; set; }
        public DateTime DatabaseStartedAt { get; set; }
        public DateTime DatabaseCompletedAt { get; set; }
        public bool DatabaseSuccess { get; set; }
        public string DatabaseError { get; set; }
        public string FilePath { get; set; }
        public long? FileSize { get; set; }
        public bool SizeWarning { get; set; }
        public bool NotificationSent { get; set; }
        /// <summary>
        /// Null when the chat summary went out; otherwise why it failed.
        /// </summary>
        public string NotificationError { get; set; }
    }
}
