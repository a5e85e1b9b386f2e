using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a combo command action that performs a asynchronous Task.
    /// </summary>
    /// <typeparam name="TView">Type of object that this action will operate on.</typeparam>
    /// <typeparam name="TViewModel">Type of the viewmodel for the view</typeparam>
    /// <typeparam name="TItem">Type of item that the combo dropdown contains.</typeparam>
    public abstract class AsyncTypedComboAction<TView, TViewModel, TItem> : TypedComboAction<TView, TViewModel, TItem>
        where TView : FrameworkElement
        where TViewModel : class
    {
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Not wanting passed in data.")]
        protected abstract Task ExecuteAsync(MultiCommandParameter<TItem> selectedItem);

        protected bool IsExecuting { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any unhandled exception that occurs in here should result in a failure.")]
        protected sealed override async void Execute(MultiCommandParameter<TItem> selectedItem)
        {
            try
            {
                IsExecuting = true;
                await ExecuteAsync(selectedItem);
            }
            catch (Exception e)
            {
                bool handled = InternalHandleException(e);
                if (!handled)
                {
                    throw;
                }
            }
            finally
            {
                IsExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        protected override bool CanExecute(MultiCommandParameter<TItem> selectedItem)
        {
            // IsExecuting is tested first, so the base check is skipped while a run is in
            // progress.
            return !IsExecuting && base.CanExecute(selectedItem);
        }
    }
}
