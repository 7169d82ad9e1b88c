namespace PgBackuperCore
{
    /// <summary>
    /// Central place for application title and version.
    /// Keeps UI strings consistent between tray and service.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>
        /// Shared title text so the tray app and the service show the same name and version.
        /// </summary>
        public const string AppTitle = "PostgreSQL Backup Z";
        public const string ServiceTitle = "PostgreSQL Backup Z Service";

        public static readonly string Version = "1.0.0.0";

        public static string AppTitleWithVersion => $"{AppTitle} v{Version}";
        public static string ServiceTitleWithVersion => $"{ServiceTitle} v{Version}";

        public const string NotAvailableText = "Недоступно";
        public static string ApplicationName => AppTitle;
        public static string ProgramVersion => $" v{Version}";
    }
}
