namespace Localization
{
    /// <summary>
    /// Texts of the tray program and its launcher, by number.
    /// </summary>
    internal static class StringTable
    {
        public static string CachedString0() => "Настройки";
        public static string CachedString1() => "-";
        public static string CachedString2() => "Выход";
        public static string CachedString4() => " — служба не установлена";
        public static string CachedString5() => "работает";
        public static string CachedString6() => "остановлена";
        public static string CachedString7() => "приостановлена";
        public static string CachedString8() => "меняет состояние";
        public static string CachedString9() => "{0}: {1}";
        public static string CachedString10() => "Служба не установлена.";
        public static string CachedString11() => "PostgreSQL Backup Z";
        public static string CachedString12() => "start";
        public static string CachedString13() => "Служба запущена.";
        public static string CachedString14() => "Не удалось запустить службу: {0}";
        public static string CachedString15() => "Ошибка";
        public static string CachedString16() => "Служба уже установлена.";
        public static string CachedString17() => "Не найден ServiceHost.exe рядом с программой или в папке службы.";
        public static string CachedString18() => "create {0} binPath= \"{1}\" start= auto DisplayName= \"PostgreSQL Backup Z Service v";
        public static string CachedString19() => "\"";
        public static string CachedString20() => "cmd.exe";
        public static string CachedString21() => "/c sc ";
        public static string CachedString22() => "runas";
        public static string CachedString23() => "Служба установлена.";
        public static string CachedString24() => "Не удалось установить службу.";
        public static string CachedString25() => "Установка службы отменена.";
        public static string CachedString26() => "Ошибка установки службы: {0}";
        public static string CachedString27() => "stop";
        public static string CachedString28() => "Служба остановлена.";
        public static string CachedString29() => "Не удалось остановить службу: {0}";
        public static string CachedString30() => "Служба перезапущена.";
        public static string CachedString31() => "Не удалось перезапустить службу: {0}";
        public static string CachedString32() => "Остановить и удалить службу резервного копирования?";
        public static string CachedString33() => "Удаление службы";
        public static string CachedString34() => "delete";
        public static string CachedString35() => "Служба удалена.";
        public static string CachedString36() => "Не удалось удалить службу: {0}";
        public static string CachedString37() => "ServiceHost.exe";
        public static string CachedString38() => "..";
        public static string CachedString39() => "001_PgBackuperService";
        public static string CachedString40() => "bin";
        public static string CachedString41() => "Release";
        public static string CachedString42() => "Debug";
        public static string CachedString43() => "{0} {1}";
        public static string CachedString44() => "Действие отменено.";
        public static string CachedString45() => "Установить службу";
        public static string CachedString46() => "Запустить службу";
        public static string CachedString47() => "Остановить службу";
        public static string CachedString48() => "Перезапустить службу";
        public static string CachedString49() => "Удалить службу";
        public static string CachedString50() => "Настройки — {0}";
        public static string CachedString51() => "Сервер:";
        public static string CachedString52() => "Порт:";
        public static string CachedString53() => "Пользователь:";
        public static string CachedString54() => "Пароль:";
        public static string CachedString55() => "Папка программ PostgreSQL (bin):";
        public static string CachedString56() => "Папка бэкапов:";
        public static string CachedString57() => "Время бэкапа (ЧЧ:мм):";
        public static string CachedString58() => "Хранить копий каждой базы:";
        public static string CachedString59() => "Отдельная папка для каждой базы:";
        public static string CachedString60() => "Архивировать бэкапы в zip:";
        public static string CachedString61() => "Лицензионный ключ:";
        public static string CachedString62() => "Уведомления в Telegram:";
        public static string CachedString63() => "Токен бота:";
        public static string CachedString64() => "ID чатов (через запятую):";
        public static string CachedString65() => "Адрес API Telegram:";
        public static string CachedString66() => "Время уведомления (ЧЧ:мм):";
        public static string CachedString67() => "Отправлять сразу после бэкапа:";
        public static string CachedString68() => "Подпись (место):";
        public static string CachedString69() => "Базы для бэкапа:";
        public static string CachedString70() => "Базы для уведомлений:";
        public static string CachedString71() => "Статус службы:";
        public static string CachedString72() => "Проверить подключение";
        public static string CachedString73() => "Обновить список баз";
        public static string CachedString74() => "Сохранить";
        public static string CachedString75() => "Бэкап сейчас";
        public static string CachedString76() => "Подключение к серверу установлено.";
        public static string CachedString77() => "Не удалось подключиться к серверу.";
        public static string CachedString78() => "Команда бэкапа отправлена службе.";
        public static string CachedString79() => "Не удалось запустить бэкап: {0}";
        public static string CachedString80() => "Не удалось сохранить настройки: {0}";
        public static string CachedString170() => "PostgreSqlBackupZ.Tray.SingleInstance";
        public static string CachedString210() => "Для работы программы нужен .NET Framework 4.8. Открыть страницу загрузки?";
        public static string CachedString211() => "Требуется .NET Framework 4.8";
        public static string CachedString212() => "https://dotnet.microsoft.com/download/dotnet-framework/net48";
        public static string CachedString213() => "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";
    }
}
