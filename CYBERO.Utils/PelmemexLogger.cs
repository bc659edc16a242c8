/*
 * Adapts Logging to Microsoft.Extensions.Logging. The provider creates one PelmemexLogger per
 * category and uses the category name as a line prefix, and each log call is formatted and
 * forwarded to Logging.WriteLog.
 */
using System;
using Microsoft.Extensions.Logging;

namespace CYBERO.Utils
{
    public class PelmemexLogger : ILogger
    {
        private Logging _logging;
        private string _prefix = "";

        public PelmemexLogger(Logging aLogging, string aPrefix)
        {
            _logging = aLogging;
            _prefix = aPrefix;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            return true;
        }

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception, string> formatter)
        {
            if (_logging != null)
            {
                string mssg = formatter(state, exception);
                if (_prefix != "")
                    mssg = "(" + _prefix + ") " + mssg;
                // The enum's numeric value becomes the level, from Trace 0 to Critical 5, and
                // Logging applies its strict less-than check. Because IsEnabled always returns
                // true, at level 3 only Trace, Debug and Information are written.
                _logging.WriteLog(mssg, Convert.ToInt32(logLevel));
            }
        }
    }

    public class PelmemexLoggerProvider : ILoggerProvider
    {
        private Logging _logging;
        private PelmemexLogger _pelmemexLogger;

        public PelmemexLoggerProvider(Logging aLogging)
        {
            _logging = aLogging;
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new PelmemexLogger(_logging, categoryName);
        }

        public void Dispose()
        {
        }
    }
}
