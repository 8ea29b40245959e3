using System;
using System.Windows.Input;

namespace Evritra.Messaging.Desktop.Ui.Utilities.Mvvm
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter is T value ? value : (T)Convert.ChangeType(parameter, typeof(T)));
        }
    }
}
