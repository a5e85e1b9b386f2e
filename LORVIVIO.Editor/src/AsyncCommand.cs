/*
 * Runs asynchronous work as a WPF command. Execute and ExecuteAsync both reject a non-null
 * parameter that is not a T. While the derived ExecuteAsyncCore runs, a flag makes CanExecute
 * return false. CanExecuteChanged subscriptions go to CommandManager.RequerySuggested, so the
 * requery raised before and after the work disables the bound controls and then enables them
 * again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// <see cref="ICommand"/> implementation for presenter action commands that need to define an asynchronous function.
    /// </summary>
    public abstract class AsyncCommand<T> : ICommand, IAsyncCommand
    {
        /// <summary>
        /// True from the start of ExecuteAsync until its core task completes or throws. While it is
        /// set, CanExecute returns false whatever CanExecuteCore says.
        /// </summary>
        private bool _executing;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            if (parameter != null && !(parameter is T))
            {
                throw new ArgumentException(string.Format(
                    "Parameter is not of the expected type '{0}.",
                    typeof(T)),
                    "parameter");
            }
            return !_executing && CanExecuteCore((T)parameter);
        }

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        protected abstract bool CanExecuteCore(T parameter);

        protected abstract Task ExecuteAsyncCore(T parameter);

        public async Task ExecuteAsync(object parameter)
        {
            if (parameter != null && !(parameter is T))
            {
                throw new ArgumentException(string.Format(
                    "Parameter is not of the expected type '{0}.",
                    typeof(T)),
                    "parameter");
            }

            // Set and announced before awaiting, so bound controls are disabled for the whole run.
            _executing = true;
            RaiseCanExecuteChanged();

            try
            {
                await ExecuteAsyncCore((T)parameter);
            }
            finally
            {
                // Cleared in finally, so a core task that throws still leaves the command usable
                // again.
                _executing = false;
                RaiseCanExecuteChanged();
            }
        }

        private void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
