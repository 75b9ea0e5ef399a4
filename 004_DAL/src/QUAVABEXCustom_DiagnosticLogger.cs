/*
 * Adapts Sentry's diagnostic logger interface to four string callbacks supplied by the caller, so
 * the SDK's own diagnostics end up in the host application's log. Each Log call formats the
 * message with its arguments, adds a fixed prefix and sends it to one callback chosen by level.
 * IsEnabled compares against a minimum level fixed at construction.
 */
using System;
using Sentry;
using Sentry.Extensibility;

namespace DAL
{
    public class QUAVABEXCustom_DiagnosticLogger : IDiagnosticLogger, IDisposable
    {
        /// <summary>
        /// IsEnabled passes levels at or above this value; Log itself does not check it.
        /// </summary>
        private readonly SentryLevel _minimalLevel;

        private readonly Action<string> _logDebug;
        private readonly Action<string> _logInfo;
        private readonly Action<string> _logWarning;
        private readonly Action<string> _logErrorOrFatal;

        /// <summary>
        /// Any callback may be null; messages for that level are then dropped silently.
        /// </summary>
        public QUAVABEXCustom_DiagnosticLogger(
            Action<string> logDebug,
            Action<string> logInfo,
            Action<string> logWarning,
            Action<string> logErrorOrFatal,
            SentryLevel minimalLevel)
        {
            _logDebug = logDebug;
            _logInfo = logInfo;
            _logWarning = logWarning;
            _logErrorOrFatal = logErrorOrFatal;
            _minimalLevel = minimalLevel;
        }

        /// <inheritdoc />
        public bool IsEnabled(SentryLevel level)
            => level >= _minimalLevel;

        /// <inheritdoc />
        public void Log(
            SentryLevel logLevel,
            string message,
            Exception exception = null,
            params object[] args)
        {
            // If formatting fails, for example on a null message or braces that do not match args,
            // the error goes to the error callback and the unformatted message is still routed
            // below.
            try
            {
                message = string.Format(message, args);
            }
            catch (Exception e)
            {
                _logErrorOrFatal?.Invoke("QUAVABEXSentry.Logger.Log.Format " + e.ToString()); 
            }
            

            if(logLevel == SentryLevel.Debug)
            {
                _logDebug?.Invoke("QUAVABEXSentry.Logger: " + message);
            }
            else if (logLevel == SentryLevel.Info)
            {
                _logInfo?.Invoke("QUAVABEXSentry.Logger: " + message);
            }
            else if (logLevel == SentryLevel.Warning)
            {
                _logWarning?.Invoke("QUAVABEXSentry.Logger: " + message);
            }
            else if ((logLevel == SentryLevel.Error) || (logLevel == SentryLevel.Fatal))
            {
                _logErrorOrFatal?.Invoke("QUAVABEXSentry.Logger: " + message);
            }
            else
            {
                // Any other level value falls back to the info callback.
                _logInfo?.Invoke("QUAVABEXSentry.Logger: " + message);
            }
            

                
                

        }

        public void Dispose()
        {
            
        }
    }
}
