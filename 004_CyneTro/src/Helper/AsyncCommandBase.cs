/*
 * Base for asynchronous commands. Execute starts ExecuteAsync and returns to WPF at once, and
 * availability is refreshed through WPF's CommandManager requery mechanism.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyneTro.Helper
{
    abstract class AsyncCommandBase : IAsyncCommand
    {
        public abstract bool CanExecute(object parameter);
        public abstract Task ExecuteAsync(object parameter);

        /// <summary>
        /// Because this is async void, an exception from the task is rethrown on the captured
        /// context instead of being returned to the caller.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Asks every command wired to CommandManager to re-evaluate CanExecute, not only this one.
        /// </summary>
        protected void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
