namespace TORVALIX.Diagnostics
{
    #region Using Directives

    using System;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// Writes diagnostic lines, stamped with the time, to the trace listeners (the application's
    /// configuration chooses where they go).
    /// </summary>
    public static class LogHelper
    {
        private static readonly Stopwatch _sinceStart = Stopwatch.StartNew();

        /// <summary>
        /// Writes a message to the log.
        /// </summary>
        public static void WriteToLog(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }

        /// <summary>
        /// Writes an exception, with its stack trace, to the log.
        /// </summary>
        public static void WriteToLog(Exception exception)
        {
            WriteToLog(exception == null ? "Exception: (null)" : exception.ToString());
        }

        /// <summary>
        /// Writes a message with the time elapsed since logging started, for timing start-up steps.
        /// </summary>
        public static void WriteElapsedTimeToLog(string message)
        {
            WriteToLog(string.Format("{0} (elapsed {1} ms)", message, _sinceStart.ElapsedMilliseconds));
        }
    }
}
