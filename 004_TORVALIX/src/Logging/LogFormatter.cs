using System;
using System.Globalization;

namespace TORVALIX.Logging
{
    /// <summary>
    /// Builds the text of a log line.
    /// </summary>
    public static class LogFormatter
    {
        /// <summary>
        /// Formats a message as "LEVEL: message", with args filled into the message when given
        /// and the exception appended on the next line.
        /// </summary>
        public static string Format(LogSeverity logLevel, string message, Exception exception, params object[] args)
        {
            var text = args != null && args.Length > 0 ? string.Format(CultureInfo.InvariantCulture, message, args) : message;
            var line = logLevel.ToString().ToUpperInvariant() + ": " + text;
            return exception == null ? line : line + Environment.NewLine + exception;
        }
    }
}
