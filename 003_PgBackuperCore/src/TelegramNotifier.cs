/*
 * Sends text notifications through the Telegram Bot API sendMessage method using plain GET
 * requests. SendMessage does nothing unless IsConfigured passes. It then cuts the text into pieces
 * of at most 3000 characters and sends each piece to every chat in turn, so all chats get the
 * first piece before the second. Chat ids come from the list setting or, when that is blank, from
 * the single-id setting.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace PgBackuperCore
{
    public class TelegramNotifier
    {
        private const int MaxTelegramMessageLength = 3000;

        private readonly BackupConfiguration _config;

        public TelegramNotifier(BackupConfiguration config)
        {
            _config = config;
        }

        /// <summary>
        /// True only when there is a config, the flag is on, the token is not blank and at least
        /// one chat id parses.
        /// </summary>
        public bool IsConfigured()
        {
            return _config != null &&
                   _config.TelegramEnabled &&
                   !string.IsNullOrWhiteSpace(_config.TelegramBotToken) &&
                   GetChatIds().Count > 0;
        }

        public void SendMessage(string message)
        {
            if (!IsConfigured() || string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            foreach (string chunk in SplitMessage(message))
            {
                foreach (string chatId in GetChatIds())
                {
                    SendMessageToChat(chunk, chatId);
                }
            }
        }

        private void SendMessageToChat(string message, string chatId)
        {
            string host = string.IsNullOrWhiteSpace(_config.TelegramApiHost)
                ? "https://api.telegram.org"
                : _config.TelegramApiHost.Trim();

            string url = string.Format(
                "{0}/bot{1}/sendMessage?chat_id={2}&text={3}",
                host,
                _config.TelegramBotToken,
                Uri.EscapeDataString(chatId),
                Uri.EscapeDataString(message));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;

            // Failures are not caught here: a 5-second timeout or an error status makes
            // GetResponse throw a WebException, which leaves SendMessage and skips the remaining
            // sends.
            using (WebResponse response = request.GetResponse())
            {
            }
        }

        private List<string> GetChatIds()
        {
            var chatIds = new List<string>();
            if (_config == null)
            {
                return chatIds;
            }

            string chatIdText = !string.IsNullOrWhiteSpace(_config.TelegramChatIds)
                ? _config.TelegramChatIds
                : _config.TelegramChatId;

            if (string.IsNullOrWhiteSpace(chatIdText))
            {
                return chatIds;
            }

            // Commas, semicolons, tabs and line breaks separate ids; for example, "123; -456"
            // followed by a newline and 789 gives 123, -456 and 789. Duplicate ids are kept, and
            // each copy is sent to.
            foreach (string value in chatIdText.Split(new[] { ',', ';', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string chatId = value.Trim();
                if (!string.IsNullOrWhiteSpace(chatId))
                {
                    chatIds.Add(chatId);
                }
            }

            return chatIds;
        }

        private IEnumerable<string> SplitMessage(string message)
        {
            if (message.Length <= MaxTelegramMessageLength)
            {
                yield return message;
                yield break;
            }

            // Cuts at fixed offsets, so 7000 characters become pieces of 3000, 3000 and 1000.
            for (int offset = 0; offset < message.Length; offset += MaxTelegramMessageLength)
            {
                int length = Math.Min(MaxTelegramMessageLength, message.Length - offset);
                yield return message.Substring(offset, length);
            }
        }
    }
}
