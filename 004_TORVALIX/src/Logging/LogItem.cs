namespace TORVALIX.Logging
{
    /// <summary>
    /// One logged message.
    /// </summary>
    public class LogItem
    {
        /// <summary>Gets or sets the message's level.</summary>
        public LogSeverity LogLevel { get; set; }

        /// <summary>Gets or sets the message as given.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the text written to the log.</summary>
        public string FormattedMessage { get; set; }
    }
}
