/*
 * Runs a Windows service that performs a daily scheduled database backup and on-demand manual
 * backups, records per-database results in a backup log, writes a status file and sends Telegram
 * summaries. A one-shot timer ticks each minute, reloads configuration, and starts the scheduled
 * run inside the configured hour unless the log already holds entries keyed to today's backup
 * time. A custom service command starts a manual run on a worker task, which can be limited to
 * databases listed in a file in the backup folder. Both paths go through PerformBackup, which uses
 * a lock-guarded flag so that only one run happens at a time. Each path then adds log entries and
 * hands the result to the Telegram logic, which either sends at once or leaves the entries for a
 * later flush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Timers;
using PgBackuperCore;

namespace PgBackuperService
{
    public class BackupService : ServiceBase
    {
        /// <summary>
        /// Custom service control codes must lie in the range 128–255; a controller sends this
        /// value to request a manual backup.
        /// </summary>
        private const int CMD_PERFORM_MANUAL_BACKUP = 128;
        private const string STATUS_FILE_NAME = "backup_status.txt";
        private const string MANUAL_BACKUP_FILE_NAME = "manual_backup_databases.txt";

        /// <summary>
        /// One-shot minute timer that OnTimerElapsed restarts after each tick, so ticks never
        /// overlap.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Created by the first manual run and reused afterwards; while a manual run lasts it
        /// refreshes the status file every 30 seconds.
        /// </summary>
        private Timer _statusTimer;
        /// <summary>
        /// Replaced on every tick and every run from freshly loaded configuration; the Telegram
        /// methods read it as it was last loaded.
        /// </summary>
        private BackupConfiguration _configuration;
        private BackupManager _backupManager;
        /// <summary>
        /// Guards only the check-and-set and the reset of _isBackupRunning, which keeps a scheduled
        /// run and a manual run from overlapping.
        /// </summary>
        private readonly object _backupLock = new object();
        private bool _isBackupRunning = false;
        /// <summary>
        /// Set by OnStop and checked by the tick, by PerformBackup before it starts a run, and
        /// before the timer is restarted.
        /// </summary>
        private bool _isStopping;
        /// <summary>
        /// Name text shown in the running status; StartStatusUpdates sets it and each status timer
        /// tick reads it.
        /// </summary>
        private string _currentRunningDatabase;

        /// <summary>
        /// CanStop and CanShutdown make the service control manager deliver OnStop and OnShutdown.
        /// </summary>
        public BackupService()
        {
            InitializeComponents();
            ServiceName = ServiceNames.BackupServiceName;
            CanStop = true;
            CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _isStopping = false;
                // A failure anywhere in this block is logged rather than rethrown; if it happens
                // before the timer is created, no tick is scheduled.
                _configuration = ConfigurationManager.LoadConfiguration();
                _backupManager = new BackupManager(_configuration);

                // Start timer to check every minute
                _timer = new Timer(60000); // 60 seconds = 1 minute
                _timer.Elapsed += OnTimerElapsed;
                // Because AutoReset is false the timer fires once, and OnTimerElapsed restarts it
                // in its finally block, so a long backup delays the next check instead of
                // overlapping it.
                _timer.AutoReset = false;
                _timer.Start();

                LogMessage(MaintenanceLogMessages.ServiceStarted);
            }
            catch (Exception ex)
            {
                LogMessage(string.Format(MaintenanceLogMessages.ServiceStartError, ex.Message), System.Diagnostics.EventLogEntryType.Error);
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Set before the timers are stopped so that a tick already in progress skips its
                // work and does not restart the timer.
                _isStopping = true;
                _timer?.Stop();
                _timer?.Dispose();
                _statusTimer?.Stop();
                _statusTimer?.Dispose();
                LogMessage(MaintenanceLogMessages.ServiceStopped);
            }
            catch (Exception ex)
            {
                LogMessage(string.Format(MaintenanceLogMessages.ServiceStopError, ex.Message), System.Diagnostics.EventLogEntryType.Error);
            }
        }

        protected override void OnShutdown()
        {
            // Shutdown takes the same path as a stop.
            OnStop();
            base.OnShutdown();
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (_isStopping)
                {
                    return;
                }

                // Reload configuration each time in case it was changed
                _configuration = ConfigurationManager.LoadConfiguration();
                _backupManager = new BackupManager(_configuration);

                // An empty or unparseable BackupTime falls back to 02:00.
                TimeSpan backupTimeSpan = ParseBackupTime(_configuration.BackupTime);
                var now = DateTime.Now;
                // Example: a BackupTime of 02:30 gives today's date at 02:30, and this exact value
                // keys the log entries of the scheduled run.
                DateTime todayBackupTime = now.Date + backupTimeSpan;
                // Any log entry keyed to today's backup time means today's backup already ran,
                // whether it succeeded or not; a manual run is keyed to its own start time and does
                // not count. Only pending notifications are then flushed, so a restart never
                // repeats the day's backup.
                if (BackupLogManager.LoadLogEntries()
                    .Any(l => l.BackupScheduledAt == todayBackupTime))
                {
                    FlushPendingTelegramNotifications();
                    return;
                }

                // The run starts only on a tick between the backup time and the end of that hour;
                // for 02:30 that window is 02:30–02:59, so a day with no tick inside it gets no
                // scheduled run.
                if (now.TimeOfDay >= backupTimeSpan && now.Hour == todayBackupTime.Hour)
                {
                    BackupRunResult result = null;
                    try
                    {
                        // Scheduled runs pass no database list and no status callbacks, so the
                        // status file is written only after the run.
                        result = PerformBackup(
                            isManual: false,
                            successMessage: ServiceStatusMessages.Success,
                            failureMessage: ServiceStatusMessages.Failure);
                        // A run rejected because a manual backup is still running leaves that run's
                        // status in place.
                        if (!_isBackupRunning)
                        {
                            WriteStatusFile(result.Success, result.Success ? ServiceStatusMessages.Success : ServiceStatusMessages.Failure);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only an exception that escapes PerformBackup lands here, because
                        // PerformBackup catches its own backup errors; the empty result still
                        // flows into the Telegram step.
                        result = new BackupRunResult
                        {
                            Success = false,
                            Results = new List<BackupResult>()
                        };
                        WriteStatusFile(false, string.Format(ServiceStatusMessages.ScheduledFailure, ex.Message));
                        LogMessage(string.Format(MaintenanceLogMessages.ScheduledBackupFailed, ex.Message), System.Diagnostics.EventLogEntryType.Error);
                    }

                    if (result != null && result.Results != null)
                    {
                        foreach (var r in result.Results)
                        {
                            // Writes one log entry per database, all keyed to todayBackupTime;
                            // these entries make later ticks today skip the run. DatabaseStartedAt
                            // is the tick time, not a per-database start.
                            BackupLogManager.AddLogEntry(new BackupLogEntry
                            {
                                BackupScheduledAt = todayBackupTime,
                                DatabaseName = r.Database,
                                DatabaseStartedAt = now,
                                DatabaseCompletedAt = r.Timestamp,
                                DatabaseSuccess = r.Success,
                                DatabaseError = r.Error ?? string.Empty,
                                FilePath = r.FilePath ?? string.Empty,
                                FileSize = r.CurrentFileSize,
                                SizeWarning = r.SizeWarning
                            });
                        }
                    }

                    // Отправка в Telegram, если включено
                    if (result != null)
                    {
                        // Passing todayBackupTime lets the Telegram step mark exactly this run's
                        // log entries.
                        SendTelegramIfNeeded(
                            result,
                            false,
                            todayBackupTime);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage(string.Format(MaintenanceLogMessages.TimerExecutionError, ex.Message), System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                // The restart comes after all the work, so the next check falls about a minute
                // after this one ends.
                if (!_isStopping)
                {
                    _timer?.Start(); // Restart timer for next check
                }
            }
        }

        protected override void OnCustomCommand(int command)
        {
            // Any other command code is handed to the base class.
            if (command == CMD_PERFORM_MANUAL_BACKUP)
            {
                // Ручной вызов из UI — запускаем бэкап в фоне
                StartBackupInBackground();
            }
            else
            {
                base.OnCustomCommand(command);
            }
        }

        private void StartBackupInBackground()
        {
            // Runs on the thread pool so the control handler returns at once; the outcome reaches
            // the user only through the status file, the log and Telegram.
            Task.Run(() =>
            {
                List<string> databasesFromFile = null;
                // The file holds one database name per line and is deleted after reading, so the
                // next manual command does not reuse the list. Example: the lines "db1", "  " and
                // " db2 " give [db1, db2].
                string backupFilePath = GetManualBackupFilePath();
                if (!string.IsNullOrEmpty(backupFilePath) && File.Exists(backupFilePath))
                {
                    try
                    {
                        databasesFromFile = File.ReadAllLines(backupFilePath, System.Text.Encoding.UTF8)
                            .Select(l => l.Trim())
                            .Where(l => !string.IsNullOrEmpty(l))
                            .ToList();
                        File.Delete(backupFilePath);
                    }
                    catch { }
                }

                // The manual run's start time serves as both its log key and the start time of
                // every database.
                DateTime scheduledTimestamp = DateTime.Now;
                // The names are joined for the messages, for example "db1, db2"; null selects the
                // full-backup message texts.
                string databasesForStatus = databasesFromFile != null && databasesFromFile.Count > 0
                    ? string.Join(", ", databasesFromFile)
                    : null;
                string successMessage = databasesForStatus != null
                    ? string.Format(ServiceStatusMessages.ManualSpecificSuccess, databasesForStatus)
                    : ServiceStatusMessages.ManualFullSuccess;
                string failureMessage = databasesForStatus != null
                    ? string.Format(ServiceStatusMessages.ManualSpecificFailure, databasesForStatus)
                    : ServiceStatusMessages.ManualFullFailure;

                BackupRunResult result = null;
                try
                {
                    // PerformBackup calls these callbacks only after it has claimed the run, so a
                    // rejected request never starts the status timer.
                    result = PerformBackup(
                        isManual: true,
                        successMessage: successMessage,
                        failureMessage: failureMessage,
                        beforeBackup: () => StartStatusUpdates(databasesForStatus),
                        afterBackup: StopStatusUpdates,
                        databaseList: databasesFromFile);
                    // A rejected run or an unexpected error returns no results and keeps the status
                    // that PerformBackup wrote for it.
                    if (result.Results.Count > 0)
                    {
                        WriteStatusFile(result.Success, result.Success ? successMessage : failureMessage);
                    }
                }
                catch (Exception ex)
                {
                    // Reached only if an exception escapes PerformBackup; the status then carries
                    // the exception's message.
                    result = new BackupRunResult
                    {
                        Success = false,
                        Results = new List<BackupResult>()
                    };
                    string failureMessageWithReason = databasesForStatus != null
                        ? string.Format(ServiceStatusMessages.ManualSpecificFailureWithReason, databasesForStatus, ex.Message)
                        : string.Format(ServiceStatusMessages.ManualFullFailureWithReason, ex.Message);
                    WriteStatusFile(false, failureMessageWithReason);
                    LogMessage(string.Format(MaintenanceLogMessages.ManualBackupFailed, ex.Message), System.Diagnostics.EventLogEntryType.Error);
                }

                if (result != null && result.Results != null)
                {
                    foreach (var r in result.Results)
                    {
                        // Unlike the scheduled path, each entry uses the manual start time as both
                        // its key and its start time.
                        BackupLogManager.AddLogEntry(new BackupLogEntry
                        {
                            BackupScheduledAt = scheduledTimestamp,
                            DatabaseName = r.Database,
                            DatabaseStartedAt = scheduledTimestamp,
                            DatabaseCompletedAt = r.Timestamp,
                            DatabaseSuccess = r.Success,
                            DatabaseError = r.Error ?? string.Empty,
                            FilePath = r.FilePath ?? string.Empty,
                            FileSize = r.CurrentFileSize,
                            SizeWarning = r.SizeWarning
                        });
                    }
                }

                if (result != null)
                {
                    // A manual run is sent only when Telegram is enabled and set to send
                    // immediately.
                    SendTelegramIfNeeded(result, true, scheduledTimestamp);
                }
            });
        }

        /// <summary>
        /// Claims the single run slot under _backupLock, runs the backup outside the lock and frees
        /// the slot in finally. Refusals (stopping or already running) and backup exceptions return
        /// Success false with an empty Results list, so a caller can tell them from real runs by
        /// the count. Only manual runs write a status for these cases.
        /// </summary>
        private BackupRunResult PerformBackup(
            bool isManual,
            string successMessage,
            string failureMessage,
            Action beforeBackup = null,
            Action afterBackup = null,
            List<string> databaseList = null)
        {
            lock (_backupLock)
            {
                if (_isStopping)
                {
                    if (isManual)
                    {
                        WriteStatusFile(false, ServiceStatusMessages.ManualServiceStopping);
                    }

                    return new BackupRunResult
                    {
                        Success = false,
                        Results = new List<BackupResult>()
                    };
                }
                if (_isBackupRunning)
                {
                    if (isManual)
                    {
                        WriteStatusFile(false, ServiceStatusMessages.ManualConflict);
                    }
                    return new BackupRunResult
                    {
                        Success = false,
                        Results = new List<BackupResult>()
                    };
                }
                // The flag is set while the lock is still held, so a second caller checking at the
                // same moment sees it and is refused rather than made to wait.
                _isBackupRunning = true;
            }

            try
            {
                // beforeBackup runs inside the try, so its exceptions reach the same catch and the
                // flag is still cleared.
                beforeBackup?.Invoke();

                // The configuration is reloaded just before the backup, so a manual run sees
                // changes made since the last tick.
                _configuration = ConfigurationManager.LoadConfiguration();
                _backupManager = new BackupManager(_configuration);
                var runResult = _backupManager.PerformBackupWithReport(databaseList);
                if (isManual)
                {
                    WriteStatusFile(runResult.Success, runResult.Success ? successMessage : failureMessage);
                }
                return runResult;
            }
            catch (Exception ex)
            {
                if (isManual)
                {
                    WriteStatusFile(false, string.Format(ServiceStatusMessages.ManualUnexpectedError, failureMessage, ex.Message));
                }
                LogMessage(string.Format(MaintenanceLogMessages.BackupProcessFailed, ex.Message), System.Diagnostics.EventLogEntryType.Error);
                return new BackupRunResult
                {
                    Success = false,
                    Results = new List<BackupResult>()
                };
            }
            finally
            {
                // The flag is cleared before afterBackup runs, so the status timer stops after the
                // slot is already free.
                lock (_backupLock)
                {
                    _isBackupRunning = false;
                }

                afterBackup?.Invoke();
            }
        }

        /// <summary>
        /// Chooses between sending now and leaving the run for FlushPendingTelegramNotifications.
        /// Log entries are marked only after a send attempt, with TelegramMessages.SendFailed as
        /// the note when the attempt returned false; the branches that return without sending leave
        /// the entries unmarked.
        /// </summary>
        private void SendTelegramIfNeeded(BackupRunResult summary, bool isManual, DateTime? scheduledAt = null)
        {
            if (summary == null)
            {
                return;
            }

            if (isManual)
            {
                // Ручной запуск шлём сразу, если включена немедленная отправка
                if (_configuration.TelegramEnabled && _configuration.TelegramSendImmediately)
                {
                    bool ok = SendTelegramSummary(summary);
                    if (scheduledAt.HasValue)
                    {
                        BackupLogManager.MarkNotificationSent(scheduledAt.Value, ok ? null : TelegramMessages.SendFailed);
                    }
                }
                return;
            }

            // Для плановых бэкапов учитываем настройки и время отправки
            if (_configuration.TelegramSendImmediately)
            {
                bool ok = SendTelegramSummary(summary);
                if (scheduledAt.HasValue)
                {
                    BackupLogManager.MarkNotificationSent(scheduledAt.Value, ok ? null : TelegramMessages.SendFailed);
                }
                return;
            }

            // Without a valid notify time, the run's entries are not marked here.
            if (string.IsNullOrWhiteSpace(_configuration.TelegramNotifyTime))
            {
                return;
            }

            TimeSpan? notifyTime = ParseNotifyTime(_configuration.TelegramNotifyTime);
            if (!notifyTime.HasValue)
            {
                return;
            }

            // Если текущее время уже перешло или равно времени уведомления — шлём
            if (DateTime.Now.TimeOfDay >= notifyTime.Value)
            {
                // The log entries are marked here as above, so the next tick's flush does not send
                // this same summary again.
                bool ok = SendTelegramSummary(summary);
                if (scheduledAt.HasValue)
                {
                    BackupLogManager.MarkNotificationSent(scheduledAt.Value, ok ? null : TelegramMessages.SendFailed);
                }
            }
        }

        /// <summary>
        /// Called on ticks after today's scheduled run has been logged. Once the notify time has
        /// passed, it groups every unmarked log entry by its run key and rebuilds one summary per
        /// run, oldest key first. It sends each summary and marks that run's entries, so unsent
        /// runs from earlier days go out too. Example: unsent entries for yesterday's 02:00 run and
        /// a manual run at 10:15 become two messages, oldest first.
        /// </summary>
        private void FlushPendingTelegramNotifications()
        {
            DateTime now = DateTime.Now;
            if (string.IsNullOrWhiteSpace(_configuration.TelegramNotifyTime))
            {
                return;
            }

            TimeSpan? notifyTime = ParseNotifyTime(_configuration.TelegramNotifyTime);
            if (!notifyTime.HasValue)
            {
                return;
            }

            if (now.TimeOfDay >= notifyTime.Value)
            {
                var pending = BackupLogManager.LoadLogEntries()
                    .Where(l => !l.NotificationSent)
                    .OrderBy(l => l.BackupScheduledAt)
                    .GroupBy(l => l.BackupScheduledAt);

                foreach (var group in pending)
                {
                    List<BackupResult> results = group
                        .Select(g => new BackupResult
                        {
                            Database = g.DatabaseName,
                            Success = g.DatabaseSuccess,
                            Error = g.DatabaseError,
                            Timestamp = g.DatabaseCompletedAt,
                            FilePath = g.FilePath,
                            CurrentFileSize = g.FileSize,
                            SizeWarning = g.SizeWarning
                        })
                        .ToList();
                    // A run counts as successful only if every database in it succeeded.
                    var summary = new BackupRunResult
                    {
                        Success = results.All(x => x.Success),
                        Results = results
                    };
                    bool ok = SendTelegramSummary(summary);
                    foreach (var entry in group)
                    {
                        // Marking goes by the run key, so the note applies to the whole group.
                        BackupLogManager.MarkNotificationSent(entry.BackupScheduledAt, ok ? null : TelegramMessages.SendFailed);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when there is nothing to send (no results, Telegram disabled, an empty
        /// database list or no matching results), so callers mark the entries done. Returns false
        /// only when the notifier is not configured or an exception is thrown, including one from
        /// SendMessage.
        /// </summary>
        private bool SendTelegramSummary(BackupRunResult summary)
        {
            try
            {
                if (summary.Results == null || summary.Results.Count == 0)
                {
                    return true;
                }

                if (!_configuration.TelegramEnabled)
                {
                    return true;
                }

                var notifier = new TelegramNotifier(_configuration);
                if (!notifier.IsConfigured())
                {
                    return false;
                }

                // When the notify list is unset, it falls back to the selected databases.
                var databases = _configuration.TelegramNotifyDatabases ?? _configuration.SelectedDatabases ?? new List<string>();
                if (databases.Count == 0)
                {
                    // Список баз для уведомлений пуст — отправлять нечего.
                    return true;
                }

                // Database names match without regard to case, and null results are skipped.
                var allowed = new HashSet<string>(databases, StringComparer.OrdinalIgnoreCase);
                var filtered = summary.Results.FindAll(r => r != null && allowed.Contains(r.Database));
                if (filtered.Count == 0)
                {
                    return true;
                }

                string freeSpaceText = GetFreeSpaceText(_configuration.BackupPath);
                string message = BuildTelegramMessage(filtered, _configuration.TelegramLocation, freeSpaceText);
                notifier.SendMessage(message);

                return true;
            }
            catch (Exception ex)
            {
                LogMessage(string.Format(MaintenanceLogMessages.TelegramSendError, ex.Message), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds a header with the location (or the not-available text) and the current time, one
        /// line per database and a footer with the free disk space. Each format string receives
        /// Environment.NewLine as an argument so that every line starts on its own line.
        /// </summary>
        private static string BuildTelegramMessage(List<BackupResult> results, string location, string freeSpaceText)
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendFormat(TelegramMessages.Summary, string.IsNullOrWhiteSpace(location) ? TelegramMessages.NotAvailable : location, DateTime.Now);
            foreach (var result in results)
            {
                if (result.Success)
                {
                    // Показываем предупреждение о размере только для успешных бэкапов
                    var statusText = result.SizeWarning ? TelegramMessages.SuccessWarning : TelegramMessages.Success;
                    builder.AppendFormat(TelegramMessages.DatabaseLine, Environment.NewLine, result.Database, statusText);
                }
                else
                {
                    // A failed database shows its filtered error text, or the unknown-error text
                    // when the error is empty.
                    var errorText = string.IsNullOrWhiteSpace(result.Error) ? TelegramMessages.UnknownError : NormalizeBackupError(result.Error);
                    builder.AppendFormat(TelegramMessages.FailureLine, Environment.NewLine, result.Database, errorText);
                }
            }
            builder.AppendFormat(TelegramMessages.Footer, Environment.NewLine, string.IsNullOrWhiteSpace(freeSpaceText) ? TelegramMessages.NotAvailable : freeSpaceText);
            return builder.ToString();
        }

        /// <summary>
        /// Keeps only the lines that mention "pg_dump:" or "error:" (case-insensitive), trimmed and
        /// joined with spaces; if no line matches, the whole error is returned unchanged. Example:
        /// "pg_dump: error: connection failed\nHINT: check host" gives "pg_dump: error: connection
        /// failed".
        /// </summary>
        private static string NormalizeBackupError(string error)
        {
            if (string.IsNullOrWhiteSpace(error))
            {
                return TelegramMessages.UnknownError;
            }

            // Splitting on CRLF, LF and CR with empty entries removed handles any line-ending
            // style.
            var parts = error.Split(new[] { Environment.NewLine, "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            var filtered = new List<string>();
            foreach (var part in parts)
            {
                var trimmed = part.Trim();
                // Сохраняем только строки с важной информацией
                if (trimmed.IndexOf("pg_dump:", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    trimmed.IndexOf("error:", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    filtered.Add(trimmed);
                }
            }

            if (filtered.Count == 0)
            {
                return error;
            }

            return string.Join(" ", filtered);
        }

        /// <summary>
        /// Reports the free space on the drive that holds the backup path; a relative path is first
        /// resolved against the process's current directory. Any failure yields the not-available
        /// text.
        /// </summary>
        private static string GetFreeSpaceText(string backupPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(backupPath))
                {
                    return TelegramMessages.NotAvailable;
                }

                var root = Path.GetPathRoot(Path.GetFullPath(backupPath));
                if (string.IsNullOrWhiteSpace(root))
                {
                    return TelegramMessages.NotAvailable;
                }

                // AvailableFreeSpace counts only the space usable by the service's account, which
                // can be less than the drive's total free space.
                var drive = new DriveInfo(root);
                return FormatBytes(drive.AvailableFreeSpace);
            }
            catch
            {
                return TelegramMessages.NotAvailable;
            }
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the last suffix is reached. Example:
        /// 5368709120 bytes divides three times to 5 with the gigabyte suffix, while 2048 TB stays
        /// at 2048 with the terabyte suffix.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            double value = bytes;
            string[] suffixes = { MaintenanceLogMessages.DiskSpaceByte, MaintenanceLogMessages.DiskSpaceKilobytes, MaintenanceLogMessages.DiskSpaceMegabytes, MaintenanceLogMessages.DiskSpaceGigabytes, MaintenanceLogMessages.DiskSpaceTerabytes };
            int index = 0;
            while (value >= 1024 && index < suffixes.Length - 1)
            {
                value /= 1024;
                index++;
            }

            return string.Format(MaintenanceLogMessages.DiskSpaceFormat, value, suffixes[index]);
        }

        /// <summary>
        /// Tries the exact BackupTimeFormat with the invariant culture first, then a general parse
        /// with the current culture; only the time of day is kept, and null means no usable time.
        /// </summary>
        private static TimeSpan? ParseNotifyTime(string backupTime)
        {
            if (string.IsNullOrWhiteSpace(backupTime))
            {
                return null;
            }

            DateTime parsedTime;
            if (DateTime.TryParseExact(backupTime, BackupServiceMessages.BackupTimeFormat, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out parsedTime))
            {
                return parsedTime.TimeOfDay;
            }

            if (DateTime.TryParse(backupTime, out parsedTime))
            {
                return parsedTime.TimeOfDay;
            }

            return null;
        }


        /// <summary>
        /// Writes the running status at once, then starts the status timer so the file gets a fresh
        /// timestamp every 30 seconds until StopStatusUpdates is called.
        /// </summary>
        private void StartStatusUpdates(string currentDatabaseName = null)
        {
            _currentRunningDatabase = currentDatabaseName;
            string statusMessage = !string.IsNullOrEmpty(currentDatabaseName)
                ? string.Format(ServiceStatusMessages.RunningDatabase, currentDatabaseName)
                : ServiceStatusMessages.BackupInProgress;
            WriteStatusFile(ServiceStatusMessages.Running, statusMessage);

            if (_statusTimer == null)
            {
                _statusTimer = new Timer(30000); // 30 seconds = 0.5 minute
                _statusTimer.AutoReset = true;
                _statusTimer.Elapsed += OnStatusTimerElapsed;
            }

            _statusTimer.Start();
        }

        /// <summary>
        /// Stops the timer but keeps it for reuse; OnStop disposes it.
        /// </summary>
        private void StopStatusUpdates()
        {
            if (_statusTimer != null)
            {
                _statusTimer.Stop();
            }
        }

        /// <summary>
        /// Tries BackupTimeFormatHH exactly, then a general parse; only the time of day counts, so
        /// both "02:30" and a full date-time at 02:30 give 02:30.
        /// </summary>
        private static TimeSpan ParseBackupTime(string backupTime)
        {
            if (string.IsNullOrWhiteSpace(backupTime))
            {
                // Если время не указано, используем 02:00 по умолчанию
                return new TimeSpan(2, 0, 0);
            }

            DateTime parsedTime;
            if (DateTime.TryParseExact(backupTime, BackupServiceMessages.BackupTimeFormatHH, System.Globalization.CultureInfo.InvariantCulture, 
                System.Globalization.DateTimeStyles.None, out parsedTime))
            {
                return parsedTime.TimeOfDay;
            }
            // Если не удалось распарсить, пробуем просто DateTime
            if (DateTime.TryParse(backupTime, out parsedTime))
            {
                return parsedTime.TimeOfDay;
            }
            // Если не удалось распарсить, используем 02:00 по умолчанию
            return new TimeSpan(2, 0, 0);
        }

        /// <summary>
        /// Maps the success flag to the success or failure status text.
        /// </summary>
        private static void WriteStatusFile(bool success, string customMessage = null)
        {
            try
            {
                WriteStatusFile(success ? ServiceStatusMessages.Success : ServiceStatusMessages.Failure, customMessage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reloads the configuration on every write so the file follows the current backup path; a
        /// relative path is resolved against the current directory and the folder is created if
        /// missing. Each write overwrites the file, so it holds only the latest status.
        /// </summary>
        private static void WriteStatusFile(string status, string customMessage = null)
        {
            try
            {
                var config = ConfigurationManager.LoadConfiguration();
                var backupPath = config.BackupPath;

                if (string.IsNullOrWhiteSpace(backupPath))
                {
                    return;
                }

                // Normalize path
                if (!Path.IsPathRooted(backupPath))
                {
                    backupPath = Path.GetFullPath(backupPath);
                }

                // Ensure directory exists
                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }

                // Write status to file
                var statusPath = Path.Combine(backupPath, STATUS_FILE_NAME);
                var statusContent = string.Format(ServiceStatusMessages.StatusFileFormat, status, DateTime.Now, customMessage ?? ServiceStatusMessages.NotAvailable);
                File.WriteAllText(statusPath, statusContent, System.Text.Encoding.UTF8);
            }
            catch
            {
                // Ignore errors when writing status file
            }
        }

        /// <summary>
        /// Builds the manual list's path in the backup folder, resolved the same way as the status
        /// file's path. When the backup path is empty or an error occurs, it returns
        /// AppInfo.NotAvailableText instead of a path.
        /// </summary>
        private static string GetManualBackupFilePath()
        {
            try
            {
                var config = ConfigurationManager.LoadConfiguration();
                var backupPath = config.BackupPath;

                if (string.IsNullOrWhiteSpace(backupPath))
                {
                    return PgBackuperCore.AppInfo.NotAvailableText;
                }

                // Normalize path
                if (!Path.IsPathRooted(backupPath))
                {
                    backupPath = Path.GetFullPath(backupPath);
                }

                return Path.Combine(backupPath, MANUAL_BACKUP_FILE_NAME);
            }
            catch
            {
                return PgBackuperCore.AppInfo.NotAvailableText;
            }
        }


        /// <summary>
        /// Registers the event source under the service name on first use, then writes the entry;
        /// any failure is swallowed.
        /// </summary>
        private void LogMessage(string message, System.Diagnostics.EventLogEntryType type = System.Diagnostics.EventLogEntryType.Information)
        {
            try
            {
                if (!System.Diagnostics.EventLog.SourceExists(ServiceNames.BackupServiceName))
                {
                    System.Diagnostics.EventLog.CreateEventSource(ServiceNames.BackupServiceName, ServiceNames.EventLogName);
                }
                System.Diagnostics.EventLog.WriteEntry(ServiceNames.BackupServiceName, message, type);
            }
            catch
            {
                // Логирование не должно прерывать работу сервиса
            }
        }

        private void InitializeComponents()
        {
        }

        /// <summary>
        /// Runs on a thread-pool thread and reads _currentRunningDatabase as StartStatusUpdates
        /// last set it.
        /// </summary>
        private void OnStatusTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Обновляем файл статуса каждые 30 секунд, пока бэкап запущен
            string statusMessage = !string.IsNullOrEmpty(_currentRunningDatabase)
                ? string.Format(ServiceStatusMessages.RunningDatabase, _currentRunningDatabase)
                : ServiceStatusMessages.BackupInProgress;
            WriteStatusFile(ServiceStatusMessages.Running, statusMessage);
        }
    }
}
