using System;
using System.Globalization;

namespace Common.Core.Logging
{
    /// <summary>
    /// Hands out loggers that write to standard error, one line per record:
    /// time, level, logger name and message, e.g.
    /// "2024-05-01 10:15:02.123 WARN  CaseManagementService: ...".
    /// </summary>
    public static class LogManager
    {
        public static ILogger GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }

        public static ILogger GetLogger(Type type)
        {
            return GetLogger(type.Name);
        }

        public static ILogger GetLogger(string name)
        {
            return new StandardErrorLogger(name);
        }

        private class StandardErrorLogger : ILogger
        {
            private readonly string name;

            public StandardErrorLogger(string name)
            {
                this.name = name;
            }

            public void Debug(string message)
            {
                Write("DEBUG", message);
            }

            public void Debug(string format, params object[] args)
            {
                Write("DEBUG", string.Format(CultureInfo.InvariantCulture, format, args));
            }

            public void Info(string message)
            {
                Write("INFO", message);
            }

            public void Warn(string message)
            {
                Write("WARN", message);
            }

            public void Error(string message)
            {
                Write("ERROR", message);
            }

            /// <summary>
            /// The exception's own text (type, message and stack trace) follows the message.
            /// </summary>
            public void Error(string message, Exception exception)
            {
                Write("ERROR", $"{message} {exception}");
            }

            /// <summary>
            /// Console.Error is synchronized, so records from different threads do not interleave.
            /// </summary>
            private void Write(string level, string message)
            {
                Console.Error.WriteLine($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} {level,-5} {name}: {message}");
            }
        }
    }
}
