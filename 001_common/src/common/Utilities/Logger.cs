/*
 * Formats log lines with a timestamp, level and a name cut to ten characters, then hands them to
 * an ILoggerService registered in IoC or, failing that, to its own WriteLine. Messages may also be
 * mirrored to Trace, and every passing message is raised through the static Logged event. Each
 * instance filters by its own LogLevel, and the event filters again by the shared EventLogLevel.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using common.Properties;

namespace common.Utilities
{
    // Wraps logging backend implementation. This is a layer added in order to keep the LogService isolated in the event the third party package is replaced in the future.
    public class Logger : ILoggerService, IDisposable
    {
        /// <summary>
        /// Shared by all instances, so console lines from different threads and loggers do not
        /// interleave.
        /// </summary>
        private static readonly object ConsoleLock = new object();
        /// <summary>
        /// Creates RootLogger, which is always the sender of the Logged event, whichever instance
        /// logged.
        /// </summary>
        static Logger()
        {
            RootLogger = new Logger("root");
            EventLogLevel = eLogLevel.Debug;
        }

        public string Name { get; set; }

        public Logger(string name)
        {
            LogLevel = eLogLevel.Debug;
            Name = name;
        }

        private bool EnableTrace { get; set; }

        /// <summary>
        /// A message passes only when its level does not compare greater than this logger's
        /// LogLevel, which starts at Debug; format arguments go through SafeStringFormat.
        /// </summary>
        [StringFormatMethod("msgFormat")]
        public void Log(eLogLevel logLevel, string msgFormat, params object[] args)
        {
            if (LogLevel < logLevel) 
                return;
            var str = msgFormat.SafeStringFormat(args);
            var formatted = $"{DateTime.Now:s}.{DateTime.Now:fff}:{logLevel,-5}:{Name.Truncate(10),-10}: {str}";

            // An IoC-registered service replaces the default output but not the Trace mirror or
            // the Logged event.
            if (IoC.IsRegistered<ILoggerService>())
            {
                IoC.Get<ILoggerService>().WriteLine(logLevel, formatted);
            }
            else
            {
                WriteLine(logLevel, formatted);
            }

            // Mirrors to Trace only when EnableTrace is set, and Debug messages are never traced.
            if (EnableTrace)
            {
                switch (logLevel)
                {
                    case eLogLevel.Log:
                        Trace.TraceInformation(formatted);
                        break;
                    case eLogLevel.Warn:
                        Trace.TraceWarning(formatted);
                        break;
                    case eLogLevel.Error:
                        Trace.TraceError(formatted);
                        break;
                    case eLogLevel.Debug:
                        break;
                }
            }
            
            OnLogged(this, new LogEventArgs(logLevel, formatted));
        }

        public void WriteLine(eLogLevel level, string logMsg)
        {
            if (Debugger.IsAttached)               // Let the Debugger print to output window if it's attached
            {
                Debugger.Log(0, null, logMsg + Environment.NewLine);
                return;                            // Otherwise we'll make sure there's a console too...
            }

            // Reached only without a debugger attached; under a debugger output goes to the
            // debugger alone.
            lock (ConsoleLock)
            {
                Console.WriteLine(logMsg);        // Duplicate to console since it's usually nice to see log in console as well (if it exists....)
            }
        }

        [StringFormatMethod("msgFormat")]public void LogDebug(string msgFormat, params object[] args) => Log(eLogLevel.Debug, msgFormat, args);

        [StringFormatMethod("msgFormat")]public void LogWarning(string msgFormat, params object[] args) => Log(eLogLevel.Warn, msgFormat, args);

        [StringFormatMethod("msgFormat")]public void LogInfo(string msgFormat, params object[] args) => Log(eLogLevel.Log, msgFormat, args);

        /// <summary>
        /// CallerMemberName fills in the calling method, so a call from Connect logs "Connect(args)
        /// ...".
        /// </summary>
        public void LogFunctionCall(string args = null, eLogLevel level = eLogLevel.Debug, 
            [CallerMemberName]string caller = null) => Log(level, $"{caller}({args}) ...");

        public void LogFunctionComplete(string args = null, eLogLevel level = eLogLevel.Debug,
            [CallerMemberName] string caller = null) => Log(level, $"{caller}({args}) - Completed");

        public class LogEventArgs : EventArgs
        {
            public LogEventArgs(eLogLevel logLevel, string logMessage)
            {
                LogMessage = logMessage;
                LogLevel = logLevel;
            }

            public eLogLevel LogLevel { get; private set; }

            public string LogMessage { get; private set; }
        }

        public static event EventHandler<LogEventArgs> Logged;

        /// <summary>
        /// Filters against the static EventLogLevel, independent of the instance LogLevel that
        /// already passed the message.
        /// </summary>
        private static void OnLogged(Logger logger, LogEventArgs e)
        {
            if(EventLogLevel < e.LogLevel)
                return;
            Logged?.Invoke(RootLogger, e);
        }

        public static eLogLevel EventLogLevel { get; set; }
        public eLogLevel LogLevel { get; set; }
        public static Logger RootLogger { get; }

        public void Dispose()
        {
            return;
        }
    }

}
