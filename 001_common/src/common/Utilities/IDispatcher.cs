/*
 * UI-thread dispatch: queue an action, or run it and get a DispatcherOperation.
 */
using System.Windows.Threading;

namespace common.Utilities
{
    public interface IDispatcher
    {
        void CheckBeginInvokeOnUI(System.Action action);
        DispatcherOperation RunOnUIAsync(System.Action action);
    }
}
