/*
 * Lets a user edit the shared backup settings in a window built entirely in code, then writes them
 * back through ConfigurationManager. One BackupConfiguration, loaded in the constructor, is both
 * the source of the fields and the target of Save, and its BackupPath locates the status file and
 * the manual-backup list. The test and refresh buttons build a PostgreSQLHelper from the unsaved
 * field values. Backup now writes the checked names to a file and then sends a custom command to
 * the service. A five-second timer rereads the status file until the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using PgBackuperCore;
using Localization;

namespace PgBackuperTray
{
    /// <summary>
    /// Settings window built in code: edits the configuration the service loads, tests the
    /// connection, lists the server's databases, asks the service for a backup now and shows the
    /// status file the service writes.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// Must equal the name the service is installed under. ServiceController resolves the name
        /// only when a command is sent, and an unknown name then throws; OnBackupNowClick catches
        /// that.
        /// </summary>
        private const string ServiceName = "PostgreSQLbackupZService";
        /// <summary>
        /// Custom command that BackupService.OnCustomCommand answers with a manual backup.
        /// </summary>
        private const int CMD_PERFORM_MANUAL_BACKUP = 128;
        /// <summary>
        /// Both file names are resolved against configuration.BackupPath, which is the last loaded
        /// or saved folder, not the unsaved text in backupPath.
        /// </summary>
        private const string STATUS_FILE_NAME = "backup_status.txt";
        private const string MANUAL_BACKUP_FILE_NAME = "manual_backup_databases.txt";

        /// <summary>
        /// Called only after SaveConfiguration returns without error; may be null.
        /// </summary>
        private readonly Action onSettingsChanged;
        /// <summary>
        /// Loaded once and never reloaded. OnSaveClick writes the fields into this same object, so
        /// after a save every later read sees the new values.
        /// </summary>
        private readonly BackupConfiguration configuration;
        /// <summary>
        /// This is a WinForms timer, so Tick runs on the UI thread and RefreshStatus may set
        /// statusText directly.
        /// </summary>
        private readonly Timer statusTimer;

        private TextBox serverHost;
        private NumericUpDown serverPort;
        private TextBox username;
        private TextBox password;
        private TextBox postgreSqlBinPath;
        private TextBox backupPath;
        private TextBox backupTime;
        private NumericUpDown keepBackupsCount;
        private CheckBox separateDbFolders;
        private CheckBox archiveBackupFiles;
        private TextBox licenseKey;
        private CheckBox telegramEnabled;
        private TextBox telegramBotToken;
        private TextBox telegramChatIds;
        private TextBox telegramApiHost;
        private TextBox telegramNotifyTime;
        private CheckBox telegramSendImmediately;
        private TextBox telegramLocation;
        private CheckedListBox selectedDatabases;
        private CheckedListBox telegramNotifyDatabases;
        private TextBox statusText;

        public SettingsForm(Action onSettingsChanged)
        {
            this.onSettingsChanged = onSettingsChanged;
            configuration = ConfigurationManager.LoadConfiguration();
            // The controls must exist before LoadFields fills them.
            InitializeComponent();
            LoadFields();

            // Refreshed while the window is open; the timer goes with the form.
            statusTimer = new Timer { Interval = 5000 };
            statusTimer.Tick += (s, e) => RefreshStatus();
            statusTimer.Start();
            // Reads the status file immediately, so the box is filled before the first five-second
            // tick.
            RefreshStatus();
        }

        private void InitializeComponent()
        {
            Text = string.Format(StringTable.SettingsTitleFormat(), AppInfo.AppTitleWithVersion);
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(600, 800);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            serverHost = AddRow(table, StringTable.ServerLabel(), new TextBox());
            serverPort = AddRow(table, StringTable.PortLabel(), new NumericUpDown { Minimum = 1, Maximum = 65535 });
            username = AddRow(table, StringTable.UserLabel(), new TextBox());
            password = AddRow(table, StringTable.PasswordLabel(), new TextBox { UseSystemPasswordChar = true });
            postgreSqlBinPath = AddRow(table, StringTable.BinPathLabel(), new TextBox());
            backupPath = AddRow(table, StringTable.BackupPathLabel(), new TextBox());
            backupTime = AddRow(table, StringTable.BackupTimeLabel(), new TextBox());
            keepBackupsCount = AddRow(table, StringTable.KeepBackupsLabel(), new NumericUpDown { Minimum = 0, Maximum = 10000 });
            separateDbFolders = AddRow(table, StringTable.SeparateFoldersLabel(), new CheckBox());
            archiveBackupFiles = AddRow(table, StringTable.ArchiveLabel(), new CheckBox());
            licenseKey = AddRow(table, StringTable.LicenseKeyLabel(), new TextBox());
            telegramEnabled = AddRow(table, StringTable.TelegramEnabledLabel(), new CheckBox());
            telegramBotToken = AddRow(table, StringTable.BotTokenLabel(), new TextBox());
            telegramChatIds = AddRow(table, StringTable.ChatIdsLabel(), new TextBox());
            telegramApiHost = AddRow(table, StringTable.ApiHostLabel(), new TextBox());
            telegramNotifyTime = AddRow(table, StringTable.NotifyTimeLabel(), new TextBox());
            telegramSendImmediately = AddRow(table, StringTable.SendImmediatelyLabel(), new CheckBox());
            telegramLocation = AddRow(table, StringTable.LocationLabel(), new TextBox());
            selectedDatabases = AddRow(table, StringTable.BackupDatabasesLabel(), new CheckedListBox { CheckOnClick = true, Height = 100 });
            telegramNotifyDatabases = AddRow(table, StringTable.NotifyDatabasesLabel(), new CheckedListBox { CheckOnClick = true, Height = 100 });
            statusText = AddRow(table, StringTable.ServiceStatusLabel(), new TextBox { ReadOnly = true, Multiline = true, Height = 60 });

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(8) };
            buttons.Controls.Add(CreateButton(StringTable.TestConnectionButton(), OnTestConnectionClick));
            buttons.Controls.Add(CreateButton(StringTable.RefreshDatabasesButton(), OnRefreshDatabasesClick));
            buttons.Controls.Add(CreateButton(StringTable.SaveButton(), OnSaveClick));
            buttons.Controls.Add(CreateButton(StringTable.BackupNowButton(), OnBackupNowClick));

            Controls.Add(table);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Places the label in column 0 and the control in column 1 of the row numbered by
        /// table.RowCount, then increments RowCount. Rows therefore follow call order: the first
        /// call fills row 0, the second row 1. Returning the control as T lets callers assign typed
        /// fields in one line.
        /// </summary>
        private static T AddRow<T>(TableLayoutPanel table, string label, T control) where T : Control
        {
            control.Dock = DockStyle.Fill;
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            table.Controls.Add(control, 1, table.RowCount);
            table.RowCount++;
            return control;
        }

        private static Button CreateButton(string text, EventHandler onClick)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += onClick;
            return button;
        }

        private void LoadFields()
        {
            serverHost.Text = configuration.ServerHost;
            // NumericUpDown.Value throws if set outside Minimum..Maximum, so saved values are
            // clamped. A port of 0 shows as 1 and 70000 as 65535, and Save then writes the clamped
            // number back.
            serverPort.Value = Math.Max(serverPort.Minimum, Math.Min(serverPort.Maximum, configuration.ServerPort));
            username.Text = configuration.Username;
            password.Text = configuration.Password;
            postgreSqlBinPath.Text = configuration.PostgreSqlBinPath;
            backupPath.Text = configuration.BackupPath;
            backupTime.Text = configuration.BackupTime;
            // Same clamp to 0..10000: a saved -5 shows as 0.
            keepBackupsCount.Value = Math.Max(keepBackupsCount.Minimum, Math.Min(keepBackupsCount.Maximum, configuration.KeepBackupsCount));
            separateDbFolders.Checked = configuration.SeparateDbFolders;
            archiveBackupFiles.Checked = configuration.ArchiveBackupFiles;
            licenseKey.Text = configuration.LicenseKey;
            telegramEnabled.Checked = configuration.TelegramEnabled;
            telegramBotToken.Text = configuration.TelegramBotToken;
            telegramChatIds.Text = configuration.TelegramChatIds;
            telegramApiHost.Text = configuration.TelegramApiHost;
            telegramNotifyTime.Text = configuration.TelegramNotifyTime;
            telegramSendImmediately.Checked = configuration.TelegramSendImmediately;
            telegramLocation.Text = configuration.TelegramLocation;
            // Until the server is queried, each list holds only its saved names, all checked.
            FillDatabaseList(selectedDatabases, configuration.SelectedDatabases, configuration.SelectedDatabases);
            FillDatabaseList(telegramNotifyDatabases, configuration.TelegramNotifyDatabases, configuration.TelegramNotifyDatabases);
        }

        /// <summary>
        /// Clears and refills the list. An item is checked when checkedNames holds it by
        /// case-sensitive match, and a null checkedNames leaves every item unchecked. A null names
        /// throws in foreach, and duplicate names appear twice.
        /// </summary>
        private static void FillDatabaseList(CheckedListBox list, IEnumerable<string> names, List<string> checkedNames)
        {
            list.Items.Clear();
            foreach (string name in names)
            {
                list.Items.Add(name, checkedNames != null && checkedNames.Contains(name));
            }
        }

        private static List<string> CheckedNames(CheckedListBox list)
        {
            // Items are only ever added as strings, so the cast holds; the order follows the list.
            return list.CheckedItems.Cast<string>().ToList();
        }

        private PostgreSQLHelper CreateHelper()
        {
            // Uses the current, unsaved field values, so testing and listing work before Save.
            // Host and bin path are trimmed; user name and password are not.
            return new PostgreSQLHelper(serverHost.Text.Trim(), (int)serverPort.Value, username.Text, password.Text, postgreSqlBinPath.Text.Trim());
        }

        private void OnTestConnectionClick(object sender, EventArgs e)
        {
            bool connected = CreateHelper().TestConnection();
            MessageBox.Show(connected ? StringTable.ConnectionSucceeded() : StringTable.ConnectionFailed(),
                StringTable.MessageCaption(),
                MessageBoxButtons.OK,
                connected ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        private void OnRefreshDatabasesClick(object sender, EventArgs e)
        {
            try
            {
                List<string> databases = CreateHelper().GetDatabases();
                // The checks come from the configuration as last loaded or saved, so any ticks
                // changed in the form since then are replaced.
                FillDatabaseList(selectedDatabases, databases, configuration.SelectedDatabases);
                FillDatabaseList(telegramNotifyDatabases, databases, configuration.TelegramNotifyDatabases);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringTable.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            try
            {
                configuration.ServerHost = serverHost.Text.Trim();
                configuration.ServerPort = (int)serverPort.Value;
                configuration.Username = username.Text;
                configuration.Password = password.Text;
                configuration.PostgreSqlBinPath = postgreSqlBinPath.Text.Trim();
                configuration.BackupPath = backupPath.Text.Trim();
                configuration.BackupTime = backupTime.Text.Trim();
                configuration.KeepBackupsCount = (int)keepBackupsCount.Value;
                configuration.SeparateDbFolders = separateDbFolders.Checked;
                configuration.ArchiveBackupFiles = archiveBackupFiles.Checked;
                configuration.LicenseKey = licenseKey.Text.Trim();
                configuration.TelegramEnabled = telegramEnabled.Checked;
                configuration.TelegramBotToken = telegramBotToken.Text.Trim();
                configuration.TelegramChatIds = telegramChatIds.Text.Trim();
                configuration.TelegramApiHost = telegramApiHost.Text.Trim();
                configuration.TelegramNotifyTime = telegramNotifyTime.Text.Trim();
                configuration.TelegramSendImmediately = telegramSendImmediately.Checked;
                // Unlike most text fields, user name, password and location keep their surrounding
                // spaces.
                configuration.TelegramLocation = telegramLocation.Text;
                configuration.SelectedDatabases = CheckedNames(selectedDatabases);
                configuration.TelegramNotifyDatabases = CheckedNames(telegramNotifyDatabases);
                // The fields are already copied into configuration before this call. If it throws,
                // the in-memory object holds the new values while the file keeps the old ones.
                ConfigurationManager.SaveConfiguration(configuration);
                onSettingsChanged?.Invoke();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(StringTable.SaveFailedFormat(), ex.Message), StringTable.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnBackupNowClick(object sender, EventArgs e)
        {
            try
            {
                // The service reads the list from the saved backup folder and deletes it; with
                // nothing checked no list is written and the service backs up all selected.
                List<string> names = CheckedNames(selectedDatabases);
                if (names.Count > 0)
                {
                    // Creates the saved backup folder when it is missing; an existing folder is
                    // left as it is.
                    Directory.CreateDirectory(configuration.BackupPath);
                    // Written before the command is sent, so the list is in place when the service
                    // handles it. The file holds one name per line in UTF-8.
                    File.WriteAllLines(Path.Combine(configuration.BackupPath, MANUAL_BACKUP_FILE_NAME), names, Encoding.UTF8);
                }

                using (var service = new ServiceController(ServiceName))
                {
                    // Windows forwards only custom codes 128–255 to a service. This call throws if
                    // the service is missing or cannot take the command, and a list written above
                    // then stays on disk.
                    service.ExecuteCommand(CMD_PERFORM_MANUAL_BACKUP);
                }

                // Confirms only that the command was sent; progress shows later through the status
                // file.
                MessageBox.Show(StringTable.BackupCommandSent(), StringTable.MessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(StringTable.BackupFailedFormat(), ex.Message), StringTable.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RefreshStatus()
        {
            try
            {
                string statusPath = Path.Combine(configuration.BackupPath, STATUS_FILE_NAME);
                // A missing file empties the box rather than leaving stale text.
                statusText.Text = File.Exists(statusPath) ? File.ReadAllText(statusPath, Encoding.UTF8) : string.Empty;
            }
            catch
            {
                // The service may be rewriting the file; the next tick reads it again.
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stopping and disposing the timer first keeps further ticks from touching controls
            // that are being torn down.
            statusTimer.Stop();
            statusTimer.Dispose();
            base.OnFormClosed(e);
        }
    }
}
