/*
 * Shows view models' messages and errors as modal WPF message boxes with a single OK button, run
 * on the application's dispatcher. An error shows only its Message.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Views;

namespace common.wpf.Services
{
    /// <summary>
    /// The dialogs view models ask for, shown as WPF message boxes over the application's main window on its UI thread.
    /// </summary>
    public class DialogService : IDialogService
    {
        public Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            return ShowAsync(message, title, MessageBoxImage.Information, afterHideCallback);
        }

        public Task ShowMessageBox(string message, string title)
        {
            return ShowAsync(message, title, MessageBoxImage.Information, null);
        }

        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            return ShowAsync(error.Message, title, MessageBoxImage.Error, afterHideCallback);
        }

        private static Task ShowAsync(string message, string title, MessageBoxImage image, Action afterHideCallback)
        {
            // The returned Task completes after the user closes the box and the callback has run,
            // so awaiting it waits for the user. It can be called from any thread.
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var owner = Application.Current.MainWindow;
                // Without a main window the box has no owner.
                if (owner != null)
                    MessageBox.Show(owner, message, title, MessageBoxButton.OK, image);
                else
                    MessageBox.Show(message, title, MessageBoxButton.OK, image);
                afterHideCallback?.Invoke();
            }).Task;
        }
    }
}
