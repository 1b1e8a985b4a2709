/*
 * WPF application base that publishes the subclass's view model locator as the "Locator" resource
 * and hooks process-wide failure handlers. Crashes from the AppDomain and exceptions from
 * unobserved tasks both end up in LogExceptionToDiskAndLogger. That method breaks into an attached
 * debugger, appends the message to a time-stamped crash file in the user's Personal folder and
 * then logs it at error level. Only AppDomain crashes that carry an Exception object also show a
 * message box titled with the subclass's Title.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using common.Utilities;
using common.wpf.ViewModels;

namespace common.wpf
{
    public abstract class GsApplication : Application
    {
        private readonly Logger _logger = new Logger("GsApp");

        public abstract string Title { get; }
        protected abstract CommonViewModelLocator ViewModelLocator { get; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // the views bind to the view model locator under this key; the startup window is loaded after OnStartup
            Resources["Locator"] = ViewModelLocator;
            base.OnStartup(e);

            // The handlers are attached only after base.OnStartup returns, so a failure raised
            // inside base.OnStartup is not routed through them.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }


        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            LogExceptionToDiskAndLogger(sender, unhandledExceptionEventArgs);

            // ExceptionObject may be a non-Exception object; such crashes are still written to
            // disk and the logger, but no dialog is shown.
            var ex = unhandledExceptionEventArgs.ExceptionObject as Exception;
            if (ex == null)
                return;

            // The dialog text, message plus full exception, is passed through Truncate(255) before
            // display.
            MessageBox.Show(
                "Unhandled Exception: {0}\n{1}".SafeStringFormat(ex.Message, ex).Truncate(255),
                string.Format("Fatal error in {0}", Title));
        }

        public static void BreakIfDebuggerAttached()
        {
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
        }

        /// <summary>
        /// Unobserved task exceptions are only logged; unlike AppDomain crashes, they show no
        /// dialog.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var logMsg = string.Format("UnobservedTaskExecption: {0}, observed:{1}, ex:{2}, Innerexecptions:{3}",
                sender,
                e.Observed,
                e.Exception,
                string.Join("\n\t", e.Exception.InnerExceptions));
            LogExceptionToDiskAndLogger(logMsg);
        }


        private void LogExceptionToDiskAndLogger(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var logMsg = string.Format("Unhandled exception from {0}: args:{1}, ex:{2}",
                sender,
                unhandledExceptionEventArgs,
                unhandledExceptionEventArgs.ExceptionObject);

            LogExceptionToDiskAndLogger(logMsg);
        }

        private void LogExceptionToDiskAndLogger(string logMsg)
        {
            BreakIfDebuggerAttached();
            // The file name is "{Title}-CrashLog-{sortable timestamp}.txt". The "s" format writes
            // times with colons, which are not allowed in Windows file names, so every ':' (and
            // any '\' from Title) becomes '-'. Failures within the same second append to the same
            // file.
            File.AppendAllText(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    string.Format("{0}-CrashLog-{1:s}.txt", Title, DateTime.Now)
                        .Replace(':', '-').Replace('\\', '-')), logMsg);

            _logger.Log(eLogLevel.Error, logMsg);
        }
    }
}
