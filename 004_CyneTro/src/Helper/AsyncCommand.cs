/*
 * Wraps a Func<Task> as an asynchronous WPF command. An optional predicate decides whether the
 * command can run, and without one it can always run. The command parameter reaches that predicate
 * but is never passed to the task.
 */
using System;
using System.Threading.Tasks;

namespace CyneTro.Helper
{
    class AsyncCommand : AsyncCommandBase
    {
        private readonly Func<Task> _executeAsync;
        private readonly Predicate<object> _canExecute;

        public AsyncCommand(Func<Task> executeAsync, Predicate<object> canExecute)
        {
            // A null delegate throws at construction, and the exception gives the parameter name
            // as "execute".
            if (executeAsync == null) throw new ArgumentNullException("execute");

            _executeAsync = executeAsync;
            _canExecute = canExecute;
        }

        public AsyncCommand(Func<Task> executeAsync)
        {
            if (executeAsync == null) throw new ArgumentNullException("execute");

            _executeAsync = executeAsync;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public override Task ExecuteAsync(object parameter)
        {
            return _executeAsync();
        }
    }
}
