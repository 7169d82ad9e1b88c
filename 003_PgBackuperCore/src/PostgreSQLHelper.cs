/*
 * Runs the PostgreSQL command-line tools psql, pg_dump and pg_restore as child processes to list,
 * create, drop, back up and restore databases on one server. Every operation reuses the connection
 * settings given to the constructor and passes the password to each tool through the PGPASSWORD
 * environment variable. Each operation finds its tool with FindPostgreSQLTool and builds an
 * argument string, passing host, user and database values through QuoteArgument and SQL names
 * through QuoteIdentifier. It then waits for the process and treats a non-zero exit code as
 * failure. RestoreDatabase runs DropDatabase, then CreateDatabase, then pg_restore, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace PgBackuperCore
{
    /// <summary>
    /// Holds no open connection: each public method starts new tool processes, so one instance can
    /// be kept and reused across operations.
    /// </summary>
    public class PostgreSQLHelper
    {
        private readonly string _host;
        private readonly int _port;
        private readonly string _username;
        /// <summary>
        /// Never placed on a command line; each process receives it only through PGPASSWORD.
        /// </summary>
        private readonly string _password;
        /// <summary>
        /// Folder searched first for the tools; an empty value sends FindPostgreSQLTool straight to
        /// its fallback locations.
        /// </summary>
        private readonly string _postgresBinPath;

        /// <summary>
        /// Only stores the settings, with no check or connection until a method runs; a null bin
        /// path becomes an empty string.
        /// </summary>
        public PostgreSQLHelper(string host, int port, string username, string password, string postgresBinPath)
        {
            _host = host;
            _port = port;
            _username = username;
            _password = password;
            _postgresBinPath = postgresBinPath ?? "";
        }

        /// <summary>
        /// Returns database names in the order the query sorts them, by name. psql runs with -t, so
        /// its output holds only data rows, one name per line, with no header or row-count footer.
        /// Failures are thrown rather than returned as an empty list; only a null result from
        /// Process.Start gives an empty list.
        /// </summary>
        public List<string> GetDatabases()
        {
            var databases = new List<string>();
            
            try
            {
                string psqlPath = FindPostgreSQLTool("psql.exe");
                if (string.IsNullOrEmpty(psqlPath))
                {
                    throw new Exception("Не найден psql.exe. Убедитесь, что PostgreSQL установлен.");
                }

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = psqlPath,
                    Arguments = $"-h {QuoteArgument(_host)} -p {_port} -U {QuoteArgument(_username)} -d postgres -t -c \"SELECT datname FROM pg_database WHERE datistemplate = false ORDER BY datname;\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                // libpq reads PGPASSWORD, so psql connects without prompting, and PGCLIENTENCODING
                // asks the server for UTF-8, which matches the UTF-8 decoders set on the
                // redirected streams.
                startInfo.EnvironmentVariables["PGPASSWORD"] = _password;
                startInfo.EnvironmentVariables["PGCLIENTENCODING"] = "UTF8";

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return databases;
                    }

                    // Stdout is drained before waiting so that a long list does not fill the pipe
                    // and stall psql. Stderr is read only on failure, for the error text.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode == 0)
                    {
                        // Blank lines are dropped, and each remaining line is a single name,
                        // possibly padded with spaces.
                        string[] lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string line in lines)
                        {
                            string[] columns = line.Split('|');
                            if (columns.Length == 0)
                            {
                                continue;
                            }

                            // The query selects one column, so the first '|' column is the whole
                            // line; Trim turns " mydb " into "mydb". The datistemplate filter does
                            // not exclude postgres, so it is removed by name below, and the
                            // template names are checked by name as well.
                            string db = columns[0].Trim();
                            // Фильтруем системные базы
                            if (!string.IsNullOrEmpty(db) && 
                                db != "template0" && db != "template1" && 
                                db != "postgres")
                            {
                                databases.Add(db);
                            }
                        }
                    }
                    else
                    {
                        // psql's message becomes the inner text, so the final message is the
                        // operation prefix followed by what psql reported.
                        throw new Exception(process.StandardError.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing psql or a non-zero exit code, is wrapped with the
                // operation name.
                throw new Exception($"Ошибка получения списка баз данных: {ex.Message}", ex);
            }

            return databases;
        }

        /// <summary>
        /// A missing psql, a failed start, any exception or a non-zero exit from SELECT 1 on the
        /// postgres database all give false. Exit code 0 means the host, port, user and password
        /// were accepted.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                string psqlPath = FindPostgreSQLTool("psql.exe");
                if (string.IsNullOrEmpty(psqlPath))
                {
                    return false;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = psqlPath,
                    Arguments = $"-h {QuoteArgument(_host)} -p {_port} -U {QuoteArgument(_username)} -d postgres -c \"SELECT 1;\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                startInfo.EnvironmentVariables["PGPASSWORD"] = _password;
                startInfo.EnvironmentVariables["PGCLIENTENCODING"] = "UTF8";

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return false;
                    }

                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a custom-format archive (-F c) that includes large objects (-b), the format
        /// pg_restore reads. The file name is used as given, but RestoreDatabase accepts only
        /// .backup files. The folder is created if needed, and every failure is rethrown with the
        /// database name in the message.
        /// </summary>
        public void BackupDatabase(string databaseName, string outputPath)
        {
            try
            {
                string pgDumpPath = FindPostgreSQLTool("pg_dump.exe");
                if (string.IsNullOrEmpty(pgDumpPath))
                {
                    throw new Exception("Не найден pg_dump.exe. Убедитесь, что PostgreSQL установлен.");
                }

                // Убеждаемся, что директория существует
                string directory = Path.GetDirectoryName(outputPath);
                if (!Directory.Exists(directory))
                {
                    // CreateDirectory also builds any missing parent folders, so a deep new path
                    // works in one call.
                    Directory.CreateDirectory(directory);
                }

                // -v makes pg_dump write a progress log to stderr, and that log is the text placed
                // in the exception on failure.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = pgDumpPath,
                    Arguments = $"-h {QuoteArgument(_host)} -p {_port} -U {QuoteArgument(_username)} -F c -b -v -f \"{outputPath}\" {QuoteArgument(databaseName)}",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                startInfo.EnvironmentVariables["PGPASSWORD"] = _password;
                startInfo.EnvironmentVariables["PGCLIENTENCODING"] = "UTF8";

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        throw new Exception("Не удалось запустить процесс pg_dump.");
                    }

                    // Stderr is drained before waiting because the -v log can be large, and a
                    // full, unread pipe would stall pg_dump so that WaitForExit never returned.
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        throw new Exception($"pg_dump завершился с ошибкой. Ошибка: {error}");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Ошибка создания бэкапа {databaseName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Runs CREATE DATABASE through psql while connected to the postgres database. A blank name
        /// is rejected before the try, so its message reaches the caller without the operation
        /// prefix, while later failures get the prefix.
        /// </summary>
        public void CreateDatabase(string databaseName)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new Exception("Имя базы данных не указано.");
            }

            try
            {
                string psqlPath = FindPostgreSQLTool("psql.exe");
                if (string.IsNullOrEmpty(psqlPath))
                {
                    throw new Exception("Не найден psql.exe. Убедитесь, что PostgreSQL установлен.");
                }

                // Trimming first means "  sales " creates sales. The quoted name keeps its case
                // and may contain spaces or quotes; for example, My"Db becomes "My""Db".
                string quotedDatabaseName = QuoteIdentifier(databaseName.Trim());
                // The whole statement goes to psql as one argument: QuoteArgument wraps it and
                // escapes each identifier quote as \", so psql receives the statement unchanged.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = psqlPath,
                    Arguments = $"-h {QuoteArgument(_host)} -p {_port} -U {QuoteArgument(_username)} -d postgres -c {QuoteArgument("CREATE DATABASE " + quotedDatabaseName + ";")}",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                startInfo.EnvironmentVariables["PGPASSWORD"] = _password;
                startInfo.EnvironmentVariables["PGCLIENTENCODING"] = "UTF8";

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        throw new Exception("Не удалось запустить процесс psql.");
                    }

                    // Reading stderr to the end before WaitForExit keeps a large error output from
                    // blocking psql.
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        throw new Exception($"Не удалось создать базу данных. Ошибка: {error}");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Ошибка создания базы данных {databaseName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// IF EXISTS makes a missing database a success rather than an error, which RestoreDatabase
        /// relies on when it restores into a new name. Trimming, quoting and error wrapping work as
        /// in CreateDatabase. The server refuses to drop a database that has other active sessions,
        /// and that refusal arrives here as a non-zero exit.
        /// </summary>
        public void DropDatabase(string databaseName)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new Exception("Имя базы данных не указано.");
            }

            try
            {
                string psqlPath = FindPostgreSQLTool("psql.exe");
                if (string.IsNullOrEmpty(psqlPath))
                {
                    throw new Exception("Не найден psql.exe. Убедитесь, что PostgreSQL установлен.");
                }

                string quotedDatabaseName = QuoteIdentifier(databaseName.Trim());
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = psqlPath,
                    Arguments = $"-h {QuoteArgument(_host)} -p {_port} -U {QuoteArgument(_username)} -d postgres -c {QuoteArgument("DROP DATABASE IF EXISTS " + quotedDatabaseName + ";")}",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                startInfo.EnvironmentVariables["PGPASSWORD"] = _password;
                startInfo.EnvironmentVariables["PGCLIENTENCODING"] = "UTF8";

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        throw new Exception("Не удалось запустить процесс psql.");
                    }

                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        throw new Exception($"Не удалось удалить базу данных. Ошибка: {error}");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Ошибка удаления базы данных {databaseName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Replaces the named database with the contents of a .backup archive by dropping it,
        /// creating it empty and running pg_restore into it. The old data is gone once DropDatabase
        /// returns, so if pg_restore later fails, the database stays in whatever state pg_restore
        /// reached.
        /// </summary>
        public void RestoreDatabase(string databaseName, string backupFilePath)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new Exception("Имя базы данных не указано.");
            }

            // These checks run before the try, so their messages reach the caller without the
            // restore prefix.
            if (string.IsNullOrWhiteSpace(backupFilePath) || !File.Exists(backupFilePath))
            {
                throw new Exception("Файл бэкапа не найден.");
            }

            try
            {
                // The extension is compared in lower case, so DB.BACKUP passes and db.sql is
                // refused; this exception does get the restore prefix.
                string extension = Path.GetExtension(backupFilePath).ToLowerInvariant();

                if (extension != ".backup")
                {
                    throw new Exception("Unsupported backup format. Server backups created by PostgreSQL Backuper use .backup files.");
                }
                
                // pg_restore is looked up before the target is dropped, so a missing tool leaves it.
                string pgRestorePath = FindPostgreSQLTool("pg_restore.exe");
                if (string.IsNullOrEmpty(pgRestorePath))
                {
                    throw new Exception("Не найден pg_restore.exe. Убедитесь, что PostgreSQL установлен.");
                }

                // Удаляем базу, если она существует
                DropDatabase(databaseName);
                
                // Создаем базу данных
                CreateDatabase(databaseName);

                // -d points pg_restore at the database just created, so objects load into it
                // directly; -v sends progress to stderr.
                string arguments = $"-h {QuoteArgument(_host)} -p {_port} -U {QuoteArgument(_username)} -d {QuoteArgument(databaseName)} -v \"{backupFilePath}\"";

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = pgRestorePath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                startInfo.EnvironmentVariables["PGPASSWORD"] = _password;
                startInfo.EnvironmentVariables["PGCLIENTENCODING"] = "UTF8";

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        throw new Exception("Не удалось запустить процесс pg_restore.");
                    }

                    // Drained before waiting for the same reason as with pg_dump, because -v can
                    // produce a lot of stderr output.
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        throw new Exception($"pg_restore завершился с ошибкой. Ошибка: {error}");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Ошибка восстановления базы данных {databaseName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Returns the first path that exists, checked in this order: the configured bin folder,
        /// the bare name resolved against the current working directory, the fixed install folders
        /// from newest version to oldest, and finally the first line printed by the Windows where
        /// command, which searches the current directory and PATH. Returns null when none is found;
        /// every caller checks for that.
        /// </summary>
        private string FindPostgreSQLTool(string toolName)
        {
            // Сначала пробуем указанный путь
            if (!string.IsNullOrWhiteSpace(_postgresBinPath))
            {
                string toolPath = Path.Combine(_postgresBinPath, toolName);
                if (File.Exists(toolPath))
                {
                    return toolPath;
                }
            }

            // Пробуем стандартные пути
            string[] commonPaths = new[]
            {
                toolName, // В текущей папке
                @"C:\Program Files\PostgreSQL\17\bin\" + toolName,
                @"C:\Program Files\PostgreSQL\16\bin\" + toolName,
                @"C:\Program Files\PostgreSQL\15\bin\" + toolName,
                @"C:\Program Files\PostgreSQL\14\bin\" + toolName,
                @"C:\Program Files\PostgreSQL\13\bin\" + toolName,
                @"C:\Program Files (x86)\PostgreSQL\17\bin\" + toolName,
                @"C:\Program Files (x86)\PostgreSQL\16\bin\" + toolName,
                @"C:\Program Files (x86)\PostgreSQL\15\bin\" + toolName,
            };

            foreach (string path in commonPaths)
            {
                if (File.Exists(path))
                {
                    return path;
                }
            }

            // Пробуем найти через where
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "where",
                    Arguments = toolName,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(startInfo))
                {
                    if (process != null)
                    {
                        // where prints one match per line; only the first is kept and checked, so
                        // with two installs on PATH the earlier one wins.
                        string output = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();

                        if (!string.IsNullOrWhiteSpace(output))
                        {
                            string foundPath = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
                            if (File.Exists(foundPath))
                            {
                                return foundPath;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Игнорируем ошибки поиска
            }

            // Reached when nothing matched or where failed. Its errors are swallowed, so the
            // caller reports a missing tool instead.
            return null;
        }

        /// <summary>
        /// Applies PostgreSQL identifier quoting: it wraps the name in double quotes and doubles
        /// any inner quotes, so the name is taken literally with its case kept; for example, a"b
        /// becomes "a""b".
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Quotes one value for the standard Windows command-line parsing rules, under which
        /// backslashes matter only when they come before a double quote or the closing quote. Null
        /// becomes the empty argument "". Backslashes are counted rather than written at once, so
        /// the next character decides how many to write.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                value = "";
            }

            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                {
                    // With n backslashes before a quote, 2n+1 are written: 2n stand for the n
                    // literal backslashes and the last one escapes the quote, so one backslash
                    // followed by a quote becomes three backslashes followed by a quote.
                    builder.Append('\\', backslashes * 2 + 1);
                    builder.Append('"');
                }
                else
                {
                    // Backslashes not followed by a quote are literal to the parser and are
                    // written unchanged, so a path such as C:\dir keeps its single backslash.
                    builder.Append('\\', backslashes);
                    builder.Append(ch);
                }

                backslashes = 0;
            }

            // Trailing backslashes are doubled so they cannot escape the closing quote; a value
            // ending in one backslash ends in two, followed by the quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }
}
