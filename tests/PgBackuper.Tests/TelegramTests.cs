/*
 * Tests TelegramNotifier and the service's run summaries against ChatServer, a local HTTP listener
 * that records each request's chat_id and text and answers with a successful Bot API reply. One
 * test checks message splitting, and checks that nothing is sent when notification is off, the
 * token is missing or no chat id is given. The service tests configure a run through Prepare and
 * check when the summary goes out under TelegramSendImmediately and TelegramNotifyTime. They also
 * check that log entries end up marked as notified, so no second message follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PgBackuperCore;
using PgBackuperService;
using Xunit;

namespace PgBackuper.Tests
{
    /// <summary>Bot API on 127.0.0.1 that records each sendMessage as (chat, text).</summary>
    internal sealed class ChatServer : IDisposable
    {
        /// <summary>
        /// The listener thread appends to Messages under a lock on the list itself.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<KeyValuePair<string, string>> Messages = new List<KeyValuePair<string, string>>();
        public readonly string Host;

        public ChatServer()
        {
            // Binds port 0 so the system picks a free port, then releases it for HttpListener to
            // claim under the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Host = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Host + "/");
            _listener.Start();
            // Only one request is awaited at a time; OnRequest re-arms the listener after
            // answering, so requests are recorded in arrival order.
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            // EndGetContext throws once Dispose has closed the listener, and returning there ends
            // the receive loop.
            try { context = _listener.EndGetContext(ar); } catch { return; }
            lock (Messages)
                Messages.Add(new KeyValuePair<string, string>(context.Request.QueryString["chat_id"], context.Request.QueryString["text"]));
            byte[] body = Encoding.UTF8.GetBytes("{\"ok\":true,\"result\":{}}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            _listener.BeginGetContext(OnRequest, null);
        }

        public void Dispose() => _listener.Close();
    }

    public class TelegramTests
    {
        /// <summary>
        /// 7000 characters split into parts of 3000, 3000 and 1000. Each part goes to chat 11 and
        /// then to chat 22 before the next part, giving 11,22 three times. The list "11; 22" shows
        /// that spaces around separators are accepted. The disabled, token-less and blank-chat
        /// notifiers must send nothing, since only six messages arrive.
        /// </summary>
        [Fact]
        public void SendMessageSplitsIntoPartsAndSendsEachPartToEveryChatInTurn()
        {
            using (var server = new ChatServer())
            {
                var config = new BackupConfiguration { TelegramEnabled = true, TelegramBotToken = "1:token", TelegramChatIds = "11; 22", TelegramApiHost = server.Host };
                string text = new string('a', 3000) + new string('b', 3000) + new string('c', 1000);

                new TelegramNotifier(config).SendMessage(text);
                new TelegramNotifier(new BackupConfiguration { TelegramBotToken = "1:token", TelegramChatIds = "11", TelegramApiHost = server.Host }).SendMessage("off");
                new TelegramNotifier(new BackupConfiguration { TelegramEnabled = true, TelegramChatIds = "11", TelegramApiHost = server.Host }).SendMessage("no token");
                new TelegramNotifier(new BackupConfiguration { TelegramEnabled = true, TelegramBotToken = "1:token", TelegramChatIds = " ;", TelegramApiHost = server.Host }).SendMessage("no chat");

                Assert.Equal(new[] { "11", "22", "11", "22", "11", "22" }, server.Messages.Select(m => m.Key));
                Assert.Equal(new[] { 3000, 3000, 3000, 3000, 1000, 1000 }, server.Messages.Select(m => m.Value.Length));
                // Joining chat 22's parts in arrival order must rebuild the text exactly, so the
                // split neither drops nor adds characters.
                Assert.Equal(text, string.Concat(server.Messages.Where(m => m.Key == "22").Select(m => m.Value)));
            }
        }

        /// <summary>
        /// Selects and notifies one new database and sets BackupTime to the current minute, so the
        /// first OnTimerElapsed backs it up. Telegram is pointed at a new ChatServer with chat 42,
        /// and the settings are saved. The caller disposes both env and server.
        /// </summary>
        private static (TestEnvironment env, ChatServer server, string db) Prepare(bool sendImmediately, string notifyTime)
        {
            var env = new TestEnvironment();
            string db = env.CreateDatabase("db");
            var c = env.Configuration;
            c.SelectedDatabases.Add(db);
            c.BackupTime = DateTime.Now.ToString("HH:mm");
            var server = new ChatServer();
            c.TelegramEnabled = true;
            c.TelegramBotToken = "1:token";
            c.TelegramChatIds = "42";
            c.TelegramApiHost = server.Host;
            c.TelegramSendImmediately = sendImmediately;
            c.TelegramNotifyTime = notifyTime;
            c.TelegramNotifyDatabases.Add(db);
            env.Save();
            return (env, server, db);
        }

        /// <summary>
        /// With immediate sending, one summary reaches chat 42 and names the database. The single
        /// log entry records NotificationSent with no error, and the second tick repeats neither
        /// the backup nor the message.
        /// </summary>
        [Fact]
        public void ImmediateSummaryNamesOnlyNotifiedDatabasesAndMarksTheRun()
        {
            var (env, server, db) = Prepare(true, "");
            using (env)
            using (server)
            {
                var service = new BackupService();
                BackupServiceTests.Invoke(service, "OnTimerElapsed", null, null);
                BackupServiceTests.Invoke(service, "OnTimerElapsed", null, null);

                var message = Assert.Single(server.Messages);
                Assert.Equal("42", message.Key);
                Assert.Contains(db, message.Value);
                var entry = Assert.Single(BackupLogManager.LoadLogEntries());
                Assert.True(entry.NotificationSent);
                Assert.Null(entry.NotificationError);
            }
        }

        /// <summary>
        /// A NotifyTime one hour ahead, or 23:59 when that would cross midnight, holds the summary
        /// back after the first tick. Moving NotifyTime to 00:00 makes a later tick send it once,
        /// and the tick after that must not repeat it.
        /// </summary>
        [Fact]
        public void DeferredSummaryWaitsForNotifyTimeThenGoesOutOnce()
        {
            var ahead = DateTime.Now.AddHours(1);
            var (env, server, db) = Prepare(false, ahead.Date == DateTime.Today ? ahead.ToString("HH:mm") : "23:59");
            using (env)
            using (server)
            {
                var service = new BackupService();
                BackupServiceTests.Invoke(service, "OnTimerElapsed", null, null);
                Assert.Empty(server.Messages);
                var run = Assert.Single(BackupLogManager.LoadLogEntries());
                Assert.False(run.NotificationSent);
                // A database of the same run that is not in TelegramNotifyDatabases.
                BackupLogManager.AddLogEntry(new BackupLogEntry { BackupScheduledAt = run.BackupScheduledAt, DatabaseName = env.Prefix + "other", DatabaseSuccess = true });
                // A notified one whose dump shrank.
                BackupLogManager.AddLogEntry(new BackupLogEntry { BackupScheduledAt = run.BackupScheduledAt, DatabaseName = env.Prefix + "shrunk", DatabaseSuccess = true, SizeWarning = true });
                env.Configuration.TelegramNotifyDatabases.Add(env.Prefix + "shrunk");

                env.Configuration.TelegramNotifyTime = "00:00";
                env.Save();
                BackupServiceTests.Invoke(service, "OnTimerElapsed", null, null);
                BackupServiceTests.Invoke(service, "OnTimerElapsed", null, null);

                var message = Assert.Single(server.Messages);
                Assert.Contains(db, message.Value);
                Assert.DoesNotContain(env.Prefix + "other", message.Value);
                // The warning text is read by reflection from the internal TelegramMessages type,
                // so the assertion follows whatever wording that property returns.
                string warning = (string)typeof(BackupService).Assembly.GetType("PgBackuperService.TelegramMessages").GetProperty("SuccessWarning").GetValue(null);
                Assert.Contains(warning, message.Value);
                // Every entry must end up marked as sent, including the one whose database was
                // left out of the text.
                Assert.All(BackupLogManager.LoadLogEntries(), e => Assert.True(e.NotificationSent));
            }
        }

        /// <summary>
        /// NotifyTime 00:00 has already passed when the run happens. Across two ticks exactly one
        /// message must arrive, and the single log entry must be marked sent.
        /// </summary>
        [Fact]
        public void ScheduledRunAfterNotifyTimeIsSentOnceAndNotAgainByTheFlush()
        {
            var (env, server, _) = Prepare(false, "00:00");
            using (env)
            using (server)
            {
                var service = new BackupService();
                BackupServiceTests.Invoke(service, "OnTimerElapsed", null, null);
                BackupServiceTests.Invoke(service, "OnTimerElapsed", null, null);

                Assert.Single(server.Messages);
                Assert.True(Assert.Single(BackupLogManager.LoadLogEntries()).NotificationSent);
            }
        }
    }
}
