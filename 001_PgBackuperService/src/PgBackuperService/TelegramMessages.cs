/*
 * Names the Resources.Strings entries that build the chat summary. Every read goes back to
 * Resources.Strings.
 */
namespace PgBackuperService
{
    /// <summary>
    /// Texts of the chat summary, served by Resources.Strings.
    /// </summary>
    internal static class TelegramMessages
    {
        public static string Success => Resources.Strings.GetString09();
        public static string SendFailed => Resources.Strings.GetString14();
        public static string Summary => Resources.Strings.GetString16();
        /// <summary>
        /// Shares its entry with ServiceStatusMessages.NotAvailable, so both give one text.
        /// </summary>
        public static string NotAvailable => Resources.Strings.GetString17();
        public static string SuccessWarning => Resources.Strings.GetString18();
        public static string DatabaseLine => Resources.Strings.GetString19();
        public static string UnknownError => Resources.Strings.GetString20();
        public static string FailureLine => Resources.Strings.GetString21();
        public static string Footer => Resources.Strings.GetString22();
    }
}
