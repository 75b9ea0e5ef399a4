/*
 * Passes log calls of every level to a single message delegate, so Information, Trace, Debug,
 * Warning and Error all reach the same sink unchanged. The error overload that takes an exception
 * also hands the exception object to an optional second delegate.
 */
using System;

using DAL;

namespace BelveDex
{
    public class LoggerWrapper
    {
        public delegate void dlgLog(string message);
        public delegate void dlgExLog(Exception ex);

        private dlgLog _internalLogger;
        private dlgExLog _internalExLogger;

        /// <summary>
        /// Messages go to DAL.Logging.WriteMessage under the source name "LoggerWrapper". The
        /// exception delegate is null, so errors are logged only as text.
        /// </summary>
        public LoggerWrapper(Ribbon.TDialogWindow window) : this((msg) => { DAL.Logging.WriteMessage("LoggerWrapper", msg); }, null)
        {
        }

        public LoggerWrapper(dlgLog log, dlgExLog exlog)
        {
            _internalLogger = log;
            _internalExLogger = exlog;
        }

        /// <summary>
        /// A null message delegate makes this and the other level methods drop the text without
        /// raising an error.
        /// </summary>
        public void LogInformation(string log)
        {
            if (_internalLogger != null)
                _internalLogger(log);
        }

        internal void LogTrace(string log)
        {
            if (_internalLogger != null)
                _internalLogger(log);
        }

        internal void LogDebug(string log)
        {
            if (_internalLogger != null)
                _internalLogger(log);
        }

        internal void LogError(string log)
        {
            if (_internalLogger != null)
                _internalLogger(log);
        }

        internal void LogWarning(string log)
        {
            if (_internalLogger != null)
                _internalLogger(log);
        }

        /// <summary>
        /// Example: v "Save failed" with an IOException gives the text "Save failed: " followed by
        /// the exception's full ToString output, including the stack trace.
        /// </summary>
        internal void LogError(Exception e, string v)
        {
            if (_internalLogger != null)
                _internalLogger(v + ": " + e.ToString());
            if (_internalExLogger != null)
                _internalExLogger(e);
        }
    }
}
