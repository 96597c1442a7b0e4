using System;
using System.Collections.Generic;
using TORVALIX.Logging;

namespace TORVALIX.Models.Primitives
{
    /// <summary>
    /// Receives the program's log messages and passes them on.
    /// </summary>
    public interface IErrorModel
    {
        /// <summary>Occurs when a message at or above <see cref="LogLevel"/> is logged.</summary>
        event EventHandler<LogEventArgs> LogReceived;

        /// <summary>Gets the messages held.</summary>
        IEnumerable<LogItem> LogMessages { get; }

        /// <summary>Gets the lowest level that is logged.</summary>
        LogSeverity LogLevel { get; }

        /// <summary>Logs a message with an optional exception.</summary>
        void Log(LogSeverity logLevel, string message, Exception exception);

        /// <summary>Logs a message filled with args.</summary>
        void LogFormat(LogSeverity logLevel, string message, params object[] args);

        /// <summary>Logs a message filled with args, with an exception.</summary>
        void LogFormat(LogSeverity logLevel, string message, Exception exception, params object[] args);
    }
}
