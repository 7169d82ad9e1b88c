namespace PgBackuperService
{
    /// <summary>
    /// Time formats of the backup and notify settings, served by Resources.Strings.
    /// </summary>
    internal static class BackupServiceMessages
    {
        public static string BackupTimeFormat => Resources.Strings.GetString35();
        public static string BackupTimeFormatHH => Resources.Strings.GetString35();
    }
}
