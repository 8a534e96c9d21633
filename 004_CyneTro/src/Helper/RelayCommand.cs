/*
 * Synchronous ICommand that passes Execute to an Action<object> and CanExecute to an optional
 * predicate; with no predicate the command is always executable. CanExecuteChanged hooks into
 * CommandManager.RequerySuggested, so WPF re-checks the command on its own input events instead of
 * on an explicit notification.
 */
using System;
using System.Windows.Input;

namespace CyneTro.Helper
{
    class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Both constructors end up here, so a null action always fails at construction rather
            // than at the first Execute.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
