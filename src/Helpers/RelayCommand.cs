using System;
using System.Windows.Input;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Command over two delegates. A null canExecute means always executable. CanExecuteChanged
    /// follows CommandManager.RequerySuggested, so CommandManager.InvalidateRequerySuggested()
    /// refreshes every instance.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
