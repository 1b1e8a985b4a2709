using System;
using System.Windows.Input;

namespace common.wpf.Commands
{
    /// <summary>
    /// A command that runs an action on the UI thread; it can always run.
    /// </summary>
    public class CommandBase : ICommand
    {
        private readonly Action<object> _execute;

        public CommandBase(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
