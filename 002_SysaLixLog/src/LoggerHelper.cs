using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace SysaLix.Log
{
    using System;

    using NLog;
    public static class LoggerHelper
    {
        /// <summary>
        /// The logger is named after this class, so its level settings also decide what the cache
        /// methods below accept.
        /// </summary>
        private static readonly Lazy<ILogger> LazyLogger = new Lazy<ILogger>(LogManager.GetCurrentClassLogger);

        /// <summary>
        /// Gets the default.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static ILogger Default => LazyLogger.Value;

        /// <summary>
        /// Debug log
        /// </summary>
        /// <param name="message">log message</param>
        public static void Debug(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            Default.Debug(message);
        }

        /// <summary>
        /// Info log
        /// </summary>
        /// <param name="message">log message</param>
        public static void Info(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            Default.Info(message);
        }

        /// <summary>
        /// Log a warning
        /// </summary>
        /// <param name="message">message</param>
        public static void Warn(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            Default.Warn(message);
        }

        /// <summary>
        /// Error log
        /// </summary>
        /// <param name="message">log message</param>
        /// <param name="exception">exception</param>
        public static void Error(string message, Exception exception = null)
        {
            if (string.IsNullOrEmpty(message) && exception == null)
            {
                return;
            }

            if (exception == null)
            {
                Default.Error(message);
            }
            else
            {
                Default.Error(exception, message);
            }
        }

        /// <summary>
        /// Specifies whether cache logs in memory.
        /// </summary>
        public static bool CacheInMemory { get; set; }

        /// <summary>
        /// Debug log
        /// </summary>
        /// <param name="message">log message</param>
        public static void Debug2Cache(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // The buffer is filtered by the NLog level of the default logger even though entries
            // never pass through NLog.
            if (Default.IsDebugEnabled)
            {
                _buffer.Enqueue("[Debug] " + FormatMessage(message));
            }
        }

        /// <summary>
        /// Info log
        /// </summary>
        /// <param name="message">log message</param>
        public static void Info2Cache(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (Default.IsInfoEnabled)
            {
                _buffer.Enqueue("[ Info] " + FormatMessage(message));
            }
        }

        /// <summary>
        /// Log a warning
        /// </summary>
        /// <param name="message">message</param>
        public static void Warn2Cache(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (Default.IsWarnEnabled)
            {
                _buffer.Enqueue("[ Warn] " + FormatMessage(message));
            }
        }

        /// <summary>
        /// Error log
        /// </summary>
        /// <param name="message">log message</param>
        /// <param name="exception">exception</param>
        public static void Error2Cache(string message, Exception exception = null)
        {
            if (string.IsNullOrEmpty(message) && exception == null)
            {
                return;
            }

            // Only the message is buffered; a given exception is not written, and a null message
            // with an exception gives a line with an empty text.
            if (Default.IsErrorEnabled)
            {
                _buffer.Enqueue("[Error] " + FormatMessage(message));
            }
        }

        #region Log to file

        /// <summary>
        /// A concurrent queue lets any thread enqueue while another drains it in SaveToFile.
        /// </summary>
        private static ConcurrentQueue<string> _buffer = new ConcurrentQueue<string>();

        /// <summary>
        /// Format message adding time and thread id
        /// </summary>
        /// <param name="message">log details</param>
        /// <returns>formatted log details</returns>
        private static string FormatMessage(string message)
        {
            // The thread id is right-aligned in three characters, e.g. thread 7 becomes "  7".
            return $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [Thread:{Thread.CurrentThread.ManagedThreadId,3:###}] {message}";
        }

        /// <summary>
        /// Save log to file
        /// </summary>
        /// <param name="file">file path</param>
        /// <returns>error message if error occurred</returns>
        public static string SaveToFile(string file)
        {
            string errMsg = string.Empty;

            if (string.IsNullOrWhiteSpace(file))
            {
                return errMsg;
            }

            // With an empty buffer no directory or file is touched and the empty string is
            // returned.
            if (_buffer.Count == 0)
            {
                return errMsg;
            }

            // A bare file name gives an empty directory here, meaning the current directory,
            // which needs no creation.
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            try
            {
                using (var fs = new FileStream(file, FileMode.OpenOrCreate))
                {
                    // Seeking to the end appends to an existing file instead of overwriting its
                    // start.
                    fs.Seek(0, SeekOrigin.End);
                    using (var sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        // Entries enqueued by other threads while this loop runs are also written,
                        // so the loop can run as long as producers keep adding.
                        while (!_buffer.IsEmpty)
                        {
                            if (_buffer.TryDequeue(out string message))
                            {
                                sw.WriteLine(message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are reported through the return value, never thrown; entries already
                // dequeued before the failure are lost.
                errMsg = e.Message;
            }

            return errMsg;
        }

        #endregion
    }
}
