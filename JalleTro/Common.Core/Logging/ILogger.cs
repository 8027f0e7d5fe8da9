using System;

namespace Common.Core.Logging
{
    /// <summary>
    /// A named logger; each call writes one record at the level the method names.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);

        /// <summary>
        /// The message is a composite format string, e.g. ("took {0} ms", elapsed).
        /// </summary>
        void Debug(string format, params object[] args);

        void Info(string message);

        void Warn(string message);

        void Error(string message);

        void Error(string message, Exception exception);
    }
}
