using System;
using System.Collections.Generic;
using TORVALIX.Diagnostics;
using TORVALIX.Logging;
using TORVALIX.Models.Primitives;

namespace TORVALIX.Models
{
    /// <summary>
    /// Record of an exception that occurred while running the app. 
    /// </summary>
    public class ErrorModel : ViewModel, IErrorModel
    {
        #region Class Members

        private static IErrorModel _Current;
        private List<LogItem> _logMessages;
        private readonly LogSeverity _minimumLevel;
        #endregion
        /// <summary>
        /// Gets the current error model.
        /// </summary>
        /// <value>The current instance of the error model.</value>
        public static IErrorModel Current
        {
            get
            {
                return _Current;
            }
            // Only code in the same assembly can replace the shared instance. It stays null until
            // something assigns it.
            internal set
            {
                _Current = value;
            }
        } 
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorModel"/> class.
        /// </summary>
        public ErrorModel()
        {
            _logMessages = new List<LogItem>();
            // The minimum level is fixed at Error and is readonly, so it never changes after
            // construction.
            _minimumLevel = LogSeverity.Error;
        }

        #endregion

        #region ILogger Members

        /// <summary>
        /// Event that occurs when the error model receives a log request.
        /// </summary>
        public event EventHandler<LogEventArgs> LogReceived;

        /// <summary>
        /// Gets the log messages held by the error model.
        /// </summary>
        public IEnumerable<LogItem> LogMessages
        {
            // This is the list held by the model. Each logged item that passes the minimum level
            // is added to it.
            get { return _logMessages; }
        }

        /// <summary>
        /// Gets the minimum logging level.
        /// </summary>
        public LogSeverity LogLevel
        {
            get { return _minimumLevel; }
        }

        public void Log(LogSeverity logLevel, string message, Exception exception)
        {
            // Messages below the minimum level are dropped before formatting, so nothing is
            // written to the log file and no event is raised for them.
            if (logLevel < _minimumLevel)
            {
                return;
            }

            // The item is formatted once, and the same text goes to the log file and to listeners.
            LogItem item = new LogItem {LogLevel = logLevel, Message = message, FormattedMessage = LogFormatter.Format(logLevel, message, exception)};
            LogHelper.WriteToLog(item.FormattedMessage);
            _logMessages.Add(item);
            // This runs after the file write, so listeners only hear about messages that were
            // already written.
            RaiseLogReceivedEvent(item); 
        }

        public void LogFormat(LogSeverity logLevel, string message, params object[] args)
        {
            if (logLevel < _minimumLevel)
            {
                return;
            }

            LogItem item = new LogItem { LogLevel = logLevel, Message = message, FormattedMessage = LogFormatter.Format(logLevel, message, null, args) };
            LogHelper.WriteToLog(item.FormattedMessage);
            _logMessages.Add(item);
            RaiseLogReceivedEvent(item);  
        }

        public void LogFormat(LogSeverity logLevel, string message, Exception exception, params object[] args)
        {
            if (logLevel < _minimumLevel)
            {
                return;
            }

            LogItem item = new LogItem { LogLevel = logLevel, Message = message, FormattedMessage = LogFormatter.Format(logLevel, message, exception, args) };
            LogHelper.WriteToLog(item.FormattedMessage);
            _logMessages.Add(item);
            RaiseLogReceivedEvent(item);
        }

        protected virtual void RaiseLogReceivedEvent(LogItem ex)
        {
            // The null check skips raising when nobody is subscribed. The handler is read twice,
            // so a listener removed in between can make the second read null.
            if (LogReceived != null)
            {
                LogReceived(this, new LogEventArgs(ex));
            }      
       
        }
        #endregion

 
    }

    
}
