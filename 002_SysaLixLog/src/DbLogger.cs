using System;

namespace SysaLix.Log
{
    using System;

    using NLog;

    /// <summary>
    /// Log to database.
    /// </summary>
    public class DbLogger
    {
        /// <summary>
        /// The logger is looked up by the name "dbLogger", so this class writes only through
        /// whatever targets the NLog configuration binds to that name.
        /// </summary>
        private static readonly Lazy<ILogger> LazyLogger = new Lazy<ILogger>(() => LogManager.GetLogger("dbLogger"));

        /// <summary>
        /// Gets the default.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static ILogger Default => LazyLogger.Value;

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
        /// Log debug info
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
        /// Error log
        /// </summary>
        /// <param name="message">log message</param>
        /// <param name="exception">exception</param>
        public static void Error(string message, Exception exception = null)
        {
            // An error is written when either a message or an exception is present; only both
            // missing is dropped.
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
                // The exception overload keeps the stack trace in the log event instead of
                // flattening it into the message text.
                Default.Error(exception, message);
            }
        }
    }
}
