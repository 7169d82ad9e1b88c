/*
 * Builds a help text about point-in-time recovery without running or writing anything. The only
 * input changes the folder shown in the sample restore_command line. Every other line, including
 * the shell and PowerShell examples, is fixed text.
 */
using System.Text;

namespace PgBackuperCore
{
    public static class PostgreSqlPitrHints
    {
        /// <summary>Обучающий текст по PITR (без выполнения команд).</summary>
        public static string BuildDocumentation(string exampleWalArchiveFolder)
        {
            // A blank or whitespace-only argument falls back to a placeholder path. Any other
            // value is used trimmed.
            string folder = string.IsNullOrWhiteSpace(exampleWalArchiveFolder)
                ? "/path/to/wal_archive"
                : exampleWalArchiveFolder.Trim();

            var sb = new StringBuilder();
            sb.AppendLine("Время точки: для PostgreSQL обычно указывают UTC (суффикс Z) или согласованный с часовым поясом сервера момент — так проще сопоставлять с WAL.");
            sb.AppendLine();
            sb.AppendLine("Минимум для восстановления «назад во времени»: 1) физическая базовая копия каталога PGDATA (pg_basebackup или pg_backup_start / pg_backup_stop и копия файлов); 2) архив WAL — цепочка сегментов после базовой копии; 3) файл recovery.signal в корне PGDATA, а в postgresql.conf — restore_command и recovery_target_time.");
            sb.AppendLine();
            sb.AppendLine("Подсказка: в postgresql.conf добавьте строки вроде:");
            sb.AppendLine("  recovery_target_time = '2026-12-31 23:59:00+03'");
            // Single quotes in the folder are doubled because the sample sits inside a
            // single-quoted conf value. For example, /mnt/wal's becomes /mnt/wal''s. The folder is
            // inserted without double quotes around it.
            sb.AppendLine("  restore_command = 'cp " + folder.Replace("'", "''") + "/%f %p'");
            sb.AppendLine("  recovery_target_timeline = 'latest'");
            sb.AppendLine();
            sb.AppendLine("PostgreSQL 11 и ранее: вместо recovery.signal используется файл recovery.conf в PGDATA с теми же параметрами.");
            sb.AppendLine("Запись строк в postgresql.conf и создание recovery.signal можно выполнить вручную командами ниже (сначала остановите СУБД, потом подставьте свои значения):");
            sb.AppendLine("Перед правкой сохраните копию postgresql.conf (например postgresql.conf.pitr.bak).");
            sb.AppendLine("Старые строки restore_command / recovery_target_* удалите, чтобы не было дублей.");
            sb.AppendLine();
            sb.AppendLine("Linux / macOS / bash:");
            // These sample commands show fixed service names and data paths. They are printed for
            // the reader to adapt and are not built from the argument.
            sb.AppendLine("  sudo systemctl stop postgresql; sudo nano /etc/postgresql/*/main/postgresql.conf   # добавить три строки выше");
            sb.AppendLine("  sudo -u postgres touch /var/lib/postgresql/16/main/recovery.signal; sudo systemctl start postgresql");
            sb.AppendLine();
            sb.AppendLine("Windows (PowerShell; имя службы проверьте через Get-Service postgresql*):");
            sb.AppendLine("  Stop-Service -Name postgresql-x64-16 -Force  # имя вашей службы");
            sb.AppendLine("  notepad \"C:\\Program Files\\PostgreSQL\\16\\data\\postgresql.conf\"  # вписать три строки");
            sb.AppendLine("  New-Item -ItemType File -Path \"C:\\Program Files\\PostgreSQL\\16\\data\\recovery.signal\" -Force");
            sb.AppendLine("  Start-Service -Name postgresql-x64-16");
            sb.AppendLine();
            sb.AppendLine("Каталог архива WAL должен быть полным и без дыр относительно выбранного базового снимка.");
            // Every line was added with AppendLine, so the returned text ends with a line break.
            return sb.ToString();
        }
    }
}
