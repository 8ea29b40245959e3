/*
 * Adapts delegates to WPF's ICommand: Execute forwards to the stored action, and CanExecute
 * forwards to the optional predicate. The generic form passes the command parameter cast to T,
 * while the plain form ignores it. With no predicate, a command is always enabled and never joins
 * CommandManager requery.
 */
using System;
using System.Windows.Input;

namespace AppSelWindow.Command
{
    public class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// Required: the constructors reject a null action with ArgumentNullException, so Execute
        /// can call it without a check.
        /// </summary>
        private readonly Action<T> _execute = null;
        private readonly Predicate<T> _canExecute = null;

        public RelayCommand(Action<T> execute)
        : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast throws InvalidCastException when the parameter is not a T, and a null
            // parameter throws on unboxing when T is a value type.
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are hooked to CommandManager.RequerySuggested only when a predicate exists,
            // since without one the answer never changes. The add and remove tests match, so a
            // removal always undoes its add.
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action _execute = null;
        private readonly Func<bool> _canExecute = null;

        public RelayCommand(Action execute)
        : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public void RaiseCanExecuteChanged()
        {
            // InvalidateRequerySuggested makes WPF requery every command bound through
            // CommandManager, not only this one.
            CommandManager.InvalidateRequerySuggested();
        }

        public void Execute(object parameter)
        {
            // The parameter is ignored here; the generic form casts it to T just as its CanExecute
            // does.
            _execute();
        }
    }
}
