/*
 * Builds the tray's WinForms objects directly and reads their private controls by reflection. The
 * tests check the tray menu, and check that SettingsForm saves what is typed into it to the
 * configuration. Controls are found by field name or by displayed text, so renaming a field or
 * changing a caption breaks these tests. The save test starts from a default saved configuration
 * and a real database, so the form's database lists have an entry to check.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PgBackuperCore;
using PgBackuperTray;
using Xunit;

namespace PgBackuper.Tests
{
    public class TrayTests
    {
        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null and
        /// throws NullReferenceException; a wrong type throws InvalidCastException.
        /// </summary>
        private static T Field<T>(Form form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        [Fact]
        public void TrayMenuHoldsSettingsTheServiceCommandsAndExit()
        {
            using (var tray = new TrayApplication())
            {
                // The menu must hold exactly eight items: six commands in this order, a separator,
                // then the final item.
                var items = Field<ContextMenuStrip>(tray, "trayMenu").Items.Cast<ToolStripItem>().ToList();

                Assert.Equal(new[] { "Настройки", "Установить службу", "Запустить службу", "Остановить службу", "Перезапустить службу", "Удалить службу" },
                    items.Take(6).Select(i => i.Text));
                Assert.IsType<ToolStripSeparator>(items[6]);
                Assert.Equal("Выход", items[7].Text);
                Assert.Equal(8, items.Count);
            }
        }

        /// <summary>
        /// Looks only at the children of the form's direct controls. A button placed directly on
        /// the form, or nested deeper, is never found, and a missing caption clicks nothing without
        /// any error. Every button matching the text is clicked.
        /// </summary>
        private static void Click(SettingsForm form, string text)
        {
            foreach (Control control in form.Controls)
                foreach (Control button in control.Controls)
                    if (button is Button && button.Text == text)
                        ((Button)button).PerformClick();
        }

        /// <summary>
        /// The callback given to SettingsForm counts its calls and must run exactly once for one
        /// save. Refreshing the list queries the server typed into the form. If db is missing,
        /// IndexOf returns -1 and SetItemChecked throws.
        /// </summary>
        [Fact]
        public void SaveWritesTheTypedFieldsAndCheckedDatabasesToTheServiceConfiguration()
        {
            using (var env = new TestEnvironment())
            {
                string db = env.CreateDatabase("db");
                // Replaces the configuration saved by TestEnvironment with defaults, so every
                // asserted value has to come from the form.
                ConfigurationManager.SaveConfiguration(new BackupConfiguration());
                int changes = 0;
                using (var form = new SettingsForm(() => changes++))
                {
                    // Show raises the form's Load event before any field is filled in.
                    form.Show();
                    Field<TextBox>(form, "serverHost").Text = env.Configuration.ServerHost;
                    Field<TextBox>(form, "username").Text = env.Configuration.Username;
                    Field<TextBox>(form, "password").Text = env.Configuration.Password;
                    Field<TextBox>(form, "postgreSqlBinPath").Text = env.Configuration.PostgreSqlBinPath;
                    Field<TextBox>(form, "backupPath").Text = env.Configuration.BackupPath;
                    Field<TextBox>(form, "backupTime").Text = "04:30";
                    Field<CheckBox>(form, "telegramEnabled").Checked = true;
                    Field<TextBox>(form, "telegramBotToken").Text = "1:token";
                    Field<TextBox>(form, "telegramChatIds").Text = "11, 22";
                    Field<TextBox>(form, "telegramApiHost").Text = "http://127.0.0.1:8081";
                    Field<CheckBox>(form, "telegramSendImmediately").Checked = false;

                    Click(form, "Обновить список баз");
                    var backupList = Field<CheckedListBox>(form, "selectedDatabases");
                    backupList.SetItemChecked(backupList.Items.IndexOf(db), true);
                    var notifyList = Field<CheckedListBox>(form, "telegramNotifyDatabases");
                    notifyList.SetItemChecked(notifyList.Items.IndexOf(db), true);
                    Click(form, "Сохранить");
                }

                // Reloaded from disk, so the assertions check what was written, not the form's
                // in-memory state.
                var saved = ConfigurationManager.LoadConfiguration();
                Assert.Equal(1, changes);
                Assert.Equal(env.Configuration.PostgreSqlBinPath, saved.PostgreSqlBinPath);
                Assert.Equal(env.Configuration.Password, saved.Password);
                Assert.Equal(env.Configuration.BackupPath, saved.BackupPath);
                Assert.Equal("04:30", saved.BackupTime);
                Assert.Equal(new[] { db }, saved.SelectedDatabases);
                Assert.Equal(new[] { db }, saved.TelegramNotifyDatabases);
                Assert.True(saved.TelegramEnabled);
                Assert.False(saved.TelegramSendImmediately);
                Assert.Equal("1:token", saved.TelegramBotToken);
                Assert.Equal("11, 22", saved.TelegramChatIds);
                Assert.Equal("http://127.0.0.1:8081", saved.TelegramApiHost);
            }
        }
    }
}
