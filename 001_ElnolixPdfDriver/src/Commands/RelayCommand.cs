using System;
using System.Windows.Input;

namespace Elnolix.PdfDriver.Commands
{
    /// <summary>
    /// Relay command is utility class commonly used in MVVM applications to provide (command) binding to members of the View-Model. 
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command can always run.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // WPF re-evaluates CanExecute whenever CommandManager suggests it; there is no way to
            // raise this event by hand.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // A null parameter reaches the action as the string "<N/A>", so actions never receive
            // null.
            _execute(parameter ?? "<N/A>");
        }
    }
}
