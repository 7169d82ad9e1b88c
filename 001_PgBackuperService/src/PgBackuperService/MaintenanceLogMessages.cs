/*
 * Maps event-log texts and disk-size unit texts to named properties. Each property is
 * expression-bodied, so every read calls Resources.Strings again and nothing is cached here.
 */
namespace PgBackuperService
{
    /// <summary>
    /// Event log texts and the disk space units, served by Resources.Strings.
    /// </summary>
    internal static class MaintenanceLogMessages
    {
        public static string ServiceStarted => Resources.Strings.GetString01();
        public static string ServiceStartError => Resources.Strings.GetString02();
        public static string ServiceStopped => Resources.Strings.GetString03();
        public static string ServiceStopError => Resources.Strings.GetString04();
        public static string ScheduledBackupFailed => Resources.Strings.GetString08();
        public static string TimerExecutionError => Resources.Strings.GetString10();
        /// <summary>
        /// Reads the same entry as TimerExecutionError, so both always give identical text.
        /// </summary>
        public static string BackupProcessFailed => Resources.Strings.GetString10();
        public static string TelegramSendError => Resources.Strings.GetString15();
        /// <summary>
        /// The byte, kilobyte, megabyte, gigabyte and terabyte unit texts are separate entries,
        /// read alongside DiskSpaceFormat.
        /// </summary>
        public static string DiskSpaceByte => Resources.Strings.GetString29();
        public static string DiskSpaceKilobytes => Resources.Strings.GetString30();
        public static string DiskSpaceMegabytes => Resources.Strings.GetString31();
        public static string DiskSpaceGigabytes => Resources.Strings.GetString32();
        public static string DiskSpaceTerabytes => Resources.Strings.GetString33();
        public static string DiskSpaceFormat => Resources.Strings.GetString34();
        /// <summary>
        /// The manual-run failure text has its own entry, apart from ScheduledBackupFailed.
        /// </summary>
        public static string ManualBackupFailed => Resources.Strings.GetString52();
    }
}
