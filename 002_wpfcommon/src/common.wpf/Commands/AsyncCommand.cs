using System;
using System.Threading.Tasks;
using System.Windows.Input;
using common.Utilities;
using common.wpf.Messages;
using common.wpf.WpfUtils;
using GalaSoft.MvvmLight.Messaging;

namespace common.wpf.Commands
{
    /// <summary>
    /// A command that runs an asynchronous action. Run from the UI (<see cref="Execute"/>) it sends a
    /// <see cref="BusyMessage"/> while the action runs and reports a failure with a <see cref="MessageBoxMessage"/>;
    /// <see cref="ExecuteAsync"/> hands a failure to its caller. WPF asks CanExecute again on its own requery and on
    /// <see cref="RaiseCanExecuteChanged"/>.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private static readonly Logger Logger = new Logger(nameof(AsyncCommand));
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public Task ExecuteAsync(object parameter)
        {
            return _execute(parameter);
        }

        public async void Execute(object parameter)
        {
            var messenger = Messenger.Default;
            try
            {
                messenger.Send(new BusyMessage(true));
                await ExecuteAsync(parameter);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Command failed: {0}", e);
                messenger.Send(new MessageBoxMessage("Error", e));
            }
            finally
            {
                messenger.Send(new BusyMessage(false));
            }
        }

        public void RaiseCanExecuteChanged()
        {
            WpfUtil.ExecuteOnUiThread(() => _canExecuteChanged?.Invoke(this, EventArgs.Empty));
        }
    }
}
