using System;
using System.Windows.Threading;

namespace common.Utilities
{
    /// <summary>
    /// Runs actions on the thread of a WPF dispatcher (the application's UI thread). Without a dispatcher
    /// every action runs at once on the calling thread.
    /// </summary>
    public class UIDispatcher : IDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public UIDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void CheckBeginInvokeOnUI(Action action)
        {
            _dispatcher.SafeUIInvoke(action);
        }

        public DispatcherOperation RunOnUIAsync(Action action)
        {
            if (_dispatcher == null)
            {
                action();
                return null;
            }
            return _dispatcher.InvokeAsync(action);
        }
    }
}
