/*
 * Appends formatted log entries to a per-day text file. Log first drops entries below the minimum
 * level and makes sure the directory exists. It then builds one entry from the timestamp, padded
 * level, source and message, plus any exception details. The entry is appended under a
 * process-wide lock, and IO or access-denied failures are swallowed so they do not reach the
 * caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using VBEForge.Core.Settings;

namespace VBEForge.Core.Logging
{
    /// <summary>
    /// ファイルへ追記するロガー。
    /// </summary>
    public sealed class FileLogger : ILogger
    {
        /// <summary>
        /// Static, so every FileLogger instance in the process serializes its appends to the shared
        /// daily file.
        /// </summary>
        private static readonly object SyncRoot = new object();

        private readonly string _directory;
        private readonly string _source;
        private readonly LogLevel _minimumLevel;

        public FileLogger(string source, LogLevel minimumLevel = LogLevel.Info, string directory = null)
        {
            _source = string.IsNullOrWhiteSpace(source) ? "VBEForge" : source;
            _minimumLevel = minimumLevel;
            _directory = directory ?? AppPaths.LogDirectory;
        }

        public string CurrentLogFilePath
        {
            // Evaluated on each write, so entries after midnight go to a new file; the name does
            // not include _source, so different products share one file per day.
            get { return Path.Combine(_directory, "VBEForge_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"); }
        }

        public void Log(LogLevel level, string message, Exception exception = null)
        {
            // LogLevel is ordered Debug, Info, Warn, Error, so the default Info minimum drops only
            // Debug entries.
            if (level < _minimumLevel) return;

            try
            {
                // If the directory cannot be ensured, the entry is dropped without an error.
                if (!AppPaths.EnsureDirectory(_directory)) return;

                var sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                // PadRight(5) aligns the columns: "INFO" and "WARN" gain one space, while "DEBUG"
                // and "ERROR" already have five characters.
                sb.Append(" [").Append(level.ToString().ToUpperInvariant().PadRight(5)).Append("] ");
                sb.Append('[').Append(_source).Append("] ");
                sb.Append(message);

                if (exception != null)
                {
                    sb.AppendLine();
                    sb.Append("    ").Append(exception.GetType().FullName).Append(": ").Append(exception.Message);
                    if (exception.StackTrace != null)
                    {
                        sb.AppendLine();
                        sb.Append(exception.StackTrace);
                    }
                    if (exception.InnerException != null)
                    {
                        sb.AppendLine();
                        // The inner exception is written through its ToString, which includes its
                        // own type, message, stack trace and any deeper inner exceptions.
                        sb.Append("    ---> ").Append(exception.InnerException);
                    }
                }

                lock (SyncRoot)
                {
                    File.AppendAllText(CurrentLogFilePath, sb + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (IOException)
            {
                // ログ出力の失敗でアドインの動作自体を落とさない。
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
