/*
 * Sends actions to the UI thread through the IDispatcher resolved from IoC, throwing on a null
 * action.
 */
using System;

namespace common.wpf.WpfUtils
{
    public static class WpfUtil
    {
        public static void ExecuteOnUiThreadAsync(Action action)
        {
            if (action == null) { throw new ArgumentNullException("action"); }
            IoC.Get<Utilities.IDispatcher>().RunOnUIAsync(action);
        }

        public static void ExecuteOnUiThread(Action action)
        {
            if (action == null) { throw new ArgumentNullException("action"); }
            IoC.Get<Utilities.IDispatcher>().CheckBeginInvokeOnUI(action);
        }
    }
}
