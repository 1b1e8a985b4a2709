/*
 * Shows the application's log output in a text viewer and lets the user pick the level of messages
 * that are raised as events. The constructor subscribes to the root logger's Logged event through
 * WPF's WeakEventManager, which holds the handler weakly. Each logged message is appended to
 * LogMessages. Dispose removes that handler and sets a flag, and AddLogText checks the flag so it
 * drops any event that still arrives afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using common.Properties;
using common.Utilities;

namespace common.wpf.ViewModels
{
    public class DebugLogViewModel : ViewModelBase, IDisposable
    {
        private bool _disposed = false;

        public DebugLogViewModel()
        {
            LogMessages = new LargeTextViewerViewModel();
            // The level lives in the static Logger.EventLogLevel, so building any instance resets
            // the level for the whole application to Log.
            LogMessagesLogLevel = eLogLevel.Log;
            WeakEventManager<Logger, Logger.LogEventArgs>.AddHandler(Logger.RootLogger, "Logged", LoggerOnLogged);
        }

        void LoggerOnLogged(object sender, Logger.LogEventArgs logEventArgs)
        {
            AddLogText(logEventArgs);
        }

        /// <summary>
        /// Design-time data also goes through this method, so it follows the same disposed check as
        /// live events.
        /// </summary>
        private void AddLogText(Logger.LogEventArgs logEventArgs)
        {
            if (_disposed)
                return;

            LogMessages.AddText(logEventArgs.LogMessage);
        }

        public LargeTextViewerViewModel LogMessages { get; }

        public IEnumerable<eLogLevel> AllLogLevels
        {
            get { return Enum.GetValues(typeof(eLogLevel)).Cast<eLogLevel>(); }
        }

        public eLogLevel LogMessagesLogLevel
        {
            // There is no backing field: the getter and setter read and write the shared static
            // level, so every instance sees the same value.
            get { return Logger.EventLogLevel; }

            set
            {
                Logger.EventLogLevel = value;
                RaisePropertyChanged();
            }
        }


        public DebugLogViewModel DesignTimeData
        {
            get
            {
                // Setting the level here also changes the global Logger level.
                DebugLogViewModel lvm = new DebugLogViewModel
                {
                    LogMessagesLogLevel = eLogLevel.Debug,
                };
                lvm.AddLogText(new Logger.LogEventArgs(eLogLevel.Log, "Debug Log goes here..."));
                lvm.AddLogText(new Logger.LogEventArgs(eLogLevel.Debug, "And here..."));
                return lvm;
            }
        }

        public int? MaxLineCount
        {
            get { return LogMessages.MaxLineCount; }
            set { LogMessages.MaxLineCount = value; }
        }

        public void ClearLogMessages()
        {
            LogMessages.Clear();
        }

        public void Dispose()
        {
            WeakEventManager<Logger, Logger.LogEventArgs>.RemoveHandler(Logger.RootLogger, "Logged", LoggerOnLogged);
            _disposed = true;
        }
    }
}
