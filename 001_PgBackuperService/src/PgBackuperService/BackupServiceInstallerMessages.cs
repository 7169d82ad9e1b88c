namespace PgBackuperService
{
    /// <summary>
    /// Installer texts, served by Resources.Strings.
    /// </summary>
    internal static class BackupServiceInstallerMessages
    {
        public static string ServiceDescription => Resources.Strings.GetString53();
    }
}
