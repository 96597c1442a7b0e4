namespace TORVALIX.Logging
{
    /// <summary>
    /// Level of a log message, from least to most severe.
    /// </summary>
    public enum LogSeverity
    {
        /// <summary>Detail for debugging.</summary>
        Debug,
        /// <summary>Information.</summary>
        Info,
        /// <summary>Something unexpected that the program survives.</summary>
        Warning,
        /// <summary>An error.</summary>
        Error,
        /// <summary>An error the program cannot go on from.</summary>
        Fatal
    }
}
