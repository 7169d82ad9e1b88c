namespace PgBackuperService
{
    /// <summary>
    /// Service and event log names, served by Resources.Strings.
    /// </summary>
    internal static class ServiceNames
    {
        public static string BackupServiceName => Resources.Strings.GetString00();
        public static string EventLogName => Resources.Strings.GetString44();
    }
}
