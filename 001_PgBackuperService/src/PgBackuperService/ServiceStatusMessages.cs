/*
 * Names the Resources.Strings entries that make up the service status text. Each property reads
 * its entry again on every access.
 */
namespace PgBackuperService
{
    /// <summary>
    /// Texts of backup_status.txt, served by Resources.Strings.
    /// </summary>
    internal static class ServiceStatusMessages
    {
        public static string Success => Resources.Strings.GetString05();
        public static string Failure => Resources.Strings.GetString06();
        /// <summary>
        /// The scheduled failure has its own entry, apart from the generic Failure.
        /// </summary>
        public static string ScheduledFailure => Resources.Strings.GetString07();
        public static string ManualServiceStopping => Resources.Strings.GetString11();
        public static string ManualConflict => Resources.Strings.GetString12();
        public static string ManualUnexpectedError => Resources.Strings.GetString13();
        /// <summary>
        /// Uses the same entry as TelegramMessages.NotAvailable, so a change to that text shows in
        /// both places.
        /// </summary>
        public static string NotAvailable => Resources.Strings.GetString17();
        public static string BackupInProgress => Resources.Strings.GetString36();
        public static string RunningDatabase => Resources.Strings.GetString37();
        public static string Running => Resources.Strings.GetString38();
        public static string StatusFileFormat => Resources.Strings.GetString41();
        /// <summary>
        /// Manual results come in Full and Specific pairs, and each failure also has a WithReason
        /// variant. All six are distinct entries, so picking the wrong property gives different
        /// wording.
        /// </summary>
        public static string ManualFullSuccess => Resources.Strings.GetString46();
        public static string ManualSpecificSuccess => Resources.Strings.GetString47();
        public static string ManualFullFailure => Resources.Strings.GetString48();
        public static string ManualSpecificFailure => Resources.Strings.GetString49();
        public static string ManualFullFailureWithReason => Resources.Strings.GetString50();
        public static string ManualSpecificFailureWithReason => Resources.Strings.GetString51();
    }
}
