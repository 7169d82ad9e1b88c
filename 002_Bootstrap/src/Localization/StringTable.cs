/*
 * Holds the tray program's Russian menu, label and message texts as methods that return constants,
 * so each call yields the same literal. Entries containing {0} or {1} are composite formats for
 * string.Format. Several entries are not display text at all: they are pieces of command lines,
 * path segments, a mutex name and a registry key path.
 */
namespace Localization
{
    /// <summary>
    /// Texts of the tray program and its launcher.
    /// </summary>
    internal static class StringTable
    {
        public static string SettingsMenu() => "Настройки";
        /// <summary>
        /// WinForms menus draw an item whose text is a single hyphen as a separator line.
        /// </summary>
        public static string MenuSeparator() => "-";
        public static string ExitMenu() => "Выход";
        /// <summary>
        /// Begins with a space and a dash, so it can be appended directly after another text with
        /// no extra spacing.
        /// </summary>
        public static string NotInstalledSuffix() => " — служба не установлена";
        public static string StatusRunning() => "работает";
        public static string StatusStopped() => "остановлена";
        public static string StatusPaused() => "приостановлена";
        public static string StatusChanging() => "меняет состояние";
        /// <summary>
        /// Yields "name: state". For example, "X" and "работает" give "X: работает".
        /// </summary>
        public static string TooltipFormat() => "{0}: {1}";
        public static string ServiceNotInstalled() => "Служба не установлена.";
        public static string MessageCaption() => "PostgreSQL Backup Z";
        /// <summary>
        /// This is the sc.exe verb, like StopCommand and DeleteCommand. Put into ScArgumentsFormat
        /// "{0} {1}", "start" and a service name give "start Name".
        /// </summary>
        public static string StartCommand() => "start";
        public static string ServiceStarted() => "Служба запущена.";
        /// <summary>
        /// Each …FailedFormat and InstallErrorFormat text has one slot for an error text.
        /// SettingsForm passes ex.Message there.
        /// </summary>
        public static string StartFailedFormat() => "Не удалось запустить службу: {0}";
        public static string ErrorCaption() => "Ошибка";
        public static string ServiceAlreadyInstalled() => "Служба уже установлена.";
        public static string ServiceHostNotFound() => "Не найден ServiceHost.exe рядом с программой или в папке службы.";
        /// <summary>
        /// The DisplayName quote is left open after "v", and CreateCommandFormatEnd supplies the
        /// closing quote, so any text placed between the two ends up inside the display name.
        /// sc.exe needs the space after each "option=", as written here.
        /// </summary>
        public static string CreateCommandFormatStart() => "create {0} binPath= \"{1}\" start= auto DisplayName= \"PostgreSQL Backup Z Service v";
        public static string CreateCommandFormatEnd() => "\"";
        /// <summary>
        /// With "/c", cmd.exe runs the rest of the line as a command and then exits.
        /// </summary>
        public static string CommandShell() => "cmd.exe";
        public static string ScCommandPrefix() => "/c sc ";
        /// <summary>
        /// This shell verb starts a process elevated, behind the UAC prompt. With Process.Start and
        /// shell execute, declining the prompt throws Win32Exception.
        /// </summary>
        public static string RunAsVerb() => "runas";
        public static string ServiceInstalled() => "Служба установлена.";
        public static string InstallFailed() => "Не удалось установить службу.";
        public static string InstallCancelled() => "Установка службы отменена.";
        public static string InstallErrorFormat() => "Ошибка установки службы: {0}";
        public static string StopCommand() => "stop";
        public static string ServiceStopped() => "Служба остановлена.";
        public static string StopFailedFormat() => "Не удалось остановить службу: {0}";
        public static string ServiceRestarted() => "Служба перезапущена.";
        public static string RestartFailedFormat() => "Не удалось перезапустить службу: {0}";
        public static string UninstallQuestion() => "Остановить и удалить службу резервного копирования?";
        public static string UninstallCaption() => "Удаление службы";
        public static string DeleteCommand() => "delete";
        public static string ServiceDeleted() => "Служба удалена.";
        public static string DeleteFailedFormat() => "Не удалось удалить службу: {0}";
        /// <summary>
        /// These are path segments for finding ServiceHost.exe: ".." steps up one folder, and
        /// Release and Debug are build output folder names under bin.
        /// </summary>
        public static string ServiceHostExe() => "ServiceHost.exe";
        public static string ParentFolder() => "..";
        public static string ServiceProjectFolder() => "001_PgBackuperService";
        public static string BinFolder() => "bin";
        public static string Release() => "Release";
        public static string Debug() => "Debug";
        public static string ScArgumentsFormat() => "{0} {1}";
        public static string ActionCancelled() => "Действие отменено.";
        public static string InstallMenu() => "Установить службу";
        public static string StartMenu() => "Запустить службу";
        public static string StopMenu() => "Остановить службу";
        public static string RestartMenu() => "Перезапустить службу";
        public static string UninstallMenu() => "Удалить службу";
        public static string SettingsTitleFormat() => "Настройки — {0}";
        public static string ServerLabel() => "Сервер:";
        public static string PortLabel() => "Порт:";
        public static string UserLabel() => "Пользователь:";
        public static string PasswordLabel() => "Пароль:";
        public static string BinPathLabel() => "Папка программ PostgreSQL (bin):";
        public static string BackupPathLabel() => "Папка бэкапов:";
        /// <summary>
        /// Expects hours and minutes, e.g. "03:30"; NotifyTimeLabel uses the same pattern.
        /// </summary>
        public static string BackupTimeLabel() => "Время бэкапа (ЧЧ:мм):";
        public static string KeepBackupsLabel() => "Хранить копий каждой базы:";
        public static string SeparateFoldersLabel() => "Отдельная папка для каждой базы:";
        public static string ArchiveLabel() => "Архивировать бэкапы в zip:";
        public static string LicenseKeyLabel() => "Лицензионный ключ:";
        public static string TelegramEnabledLabel() => "Уведомления в Telegram:";
        public static string BotTokenLabel() => "Токен бота:";
        public static string ChatIdsLabel() => "ID чатов (через запятую):";
        public static string ApiHostLabel() => "Адрес API Telegram:";
        public static string NotifyTimeLabel() => "Время уведомления (ЧЧ:мм):";
        public static string SendImmediatelyLabel() => "Отправлять сразу после бэкапа:";
        public static string LocationLabel() => "Подпись (место):";
        public static string BackupDatabasesLabel() => "Базы для бэкапа:";
        public static string NotifyDatabasesLabel() => "Базы для уведомлений:";
        public static string ServiceStatusLabel() => "Статус службы:";
        public static string TestConnectionButton() => "Проверить подключение";
        public static string RefreshDatabasesButton() => "Обновить список баз";
        public static string SaveButton() => "Сохранить";
        public static string BackupNowButton() => "Бэкап сейчас";
        public static string ConnectionSucceeded() => "Подключение к серверу установлено.";
        public static string ConnectionFailed() => "Не удалось подключиться к серверу.";
        public static string BackupCommandSent() => "Команда бэкапа отправлена службе.";
        public static string BackupFailedFormat() => "Не удалось запустить бэкап: {0}";
        public static string SaveFailedFormat() => "Не удалось сохранить настройки: {0}";
        /// <summary>
        /// Two processes share one named mutex only when the names match exactly, so this text must
        /// stay the same for every copy meant to detect another.
        /// </summary>
        public static string SingleInstanceMutexName() => "PostgreSqlBackupZ.Tray.SingleInstance";
        public static string FrameworkRequiredQuestion() => "Для работы программы нужен .NET Framework 4.8. Открыть страницу загрузки?";
        public static string FrameworkRequiredCaption() => "Требуется .NET Framework 4.8";
        public static string FrameworkDownloadUrl() => "https://dotnet.microsoft.com/download/dotnet-framework/net48";
        /// <summary>
        /// Path under HKEY_LOCAL_MACHINE where .NET Framework 4.x full setup records its installed
        /// Release number. It carries no hive prefix, so whoever opens it picks the hive.
        /// </summary>
        public static string FrameworkSetupRegistryKey() => "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";
    }
}
