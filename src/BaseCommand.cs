using System;
using System.Windows.Input;

namespace SMI2
{
    /// <summary>
    /// This class allows delegating the commanding logic to methods passed as parameters,
    /// and enables a View to bind commands to objects that are not part of the element tree.
    /// </summary>
    class BaseCommand : ICommand
    {
        #region Fields

        readonly Action<object> _command;
        readonly Func<object, bool> _canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="command">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public BaseCommand(Action<object> command, Func<object, bool> canExecute = null)
        {
            // A null canExecute means the command is always enabled.
            if (command == null)
                throw new ArgumentNullException("command");

            _canExecute = canExecute;
            _command = command;
        }
        #endregion // Constructors

        #region ICommand Members

        public void Execute(object parameter)
        {
            this._command(parameter);
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            return _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to RequerySuggested makes WPF re-query CanExecute after its own input and
            // focus events, so nothing here raises the event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion
    }
}
