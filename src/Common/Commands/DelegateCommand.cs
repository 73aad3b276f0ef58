/*
 * Wraps a delegate as an ICommand that can always run, in a plain form and in a typed form that
 * hands the command parameter to the delegate.
 */
using System;
using System.Windows.Input;

namespace DAction360D.Common.Commands
{
    /// <summary>
    /// A command that runs an action.
    /// </summary>
    class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// CanExecute never changes, so handlers are discarded and the event never fires.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// A command that runs an action with its parameter.
    /// </summary>
    class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter of another type, or null, passes default(T): a DelegateCommand<int>
            // given the string "5" runs with 0.
            _execute(parameter is T value ? value : default(T));
        }
    }
}
