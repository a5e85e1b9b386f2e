/*
 * Runs a button action whose work is an awaited task. Execute sets IsExecuting and awaits the
 * derived ExecuteAsync. Any exception goes to InternalHandleException, and is rethrown only if
 * that returns false. The flag is always cleared and a requery raised, while CanExecute adds the
 * flag to the base condition.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a command action that performs a asynchronous Task.
    /// </summary>
    /// <typeparam name="TView">Type of object that this action will operate on.</typeparam>
    /// <typeparam name="TViewModel">Type of the viewmodel for the view</typeparam>
    public abstract class AsyncTypedButtonAction<TView, TViewModel> : TypedButtonAction<TView, TViewModel>
        where TView : FrameworkElement
        where TViewModel : class
    {
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Not wanting passed in data.")]
        protected abstract Task ExecuteAsync();

        protected bool IsExecuting { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any unhandled exception that occurs in here should result in a failure.")]
        protected override async void Execute()
        {
            try
            {
                this.IsExecuting = true;
                await ExecuteAsync();
            }
            catch (Exception e)
            {
                bool handled = InternalHandleException(e);
                if (!handled)
                {
                    // Rethrown from an async void method, so no caller can await or catch it here.
                    throw;
                }
            }
            finally
            {
                // The finally block also runs before a rethrow, so the button is re-enabled
                // whether the task succeeded, was handled or failed.
                IsExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        protected override bool CanExecute()
        {
            // Both the base condition and the flag must allow it, so the button stays disabled
            // while a run is pending.
            return base.CanExecute() && !IsExecuting;
        }
    }
}
