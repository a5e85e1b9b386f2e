using System;
using System.Threading;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Base.Windows.Dialogs;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// Progress display box static helper class.
    /// </summary>
    public static class ProgressBox
    {

        #region Public Methods

        /// <summary>
        /// Show a progress dialog box around an existing task.
        /// </summary>
        public static bool Show(ITask task, ITaskContext context, CancellationTokenSource cts, String title)
        {
            TaskExecutionDialog dlg = new TaskExecutionDialog();
            // AutoCloseOnCompletion lets the dialog close by itself when the task ends, so
            // ShowDialog returns without user input.
            TaskExecutionViewModel vm = new TaskExecutionViewModel(title, task, cts, context);
            vm.AutoCloseOnCompletion = true;
            dlg.DataContext = vm;
            bool? result = dlg.ShowDialog();
            // A null result from ShowDialog is reported as success; only an explicit false returns
            // false.
            if (!result.HasValue)
                return (true);

            return (result.Value);
        }

        /// <summary>
        /// Show a progress box around a task; with a given title and context.
        /// </summary>
        public static bool Show(String title, Action<ITaskContext, IProgress<TaskProgress>> action)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            ITask task = new ActionTask(title, action);
            ITaskContext context = new TaskContext();
            // Here the view model goes to the dialog constructor rather than DataContext, and the
            // token source is never exposed, so the caller cannot cancel it.
            TaskExecutionViewModel vm = new TaskExecutionViewModel(title, task, cts, context);
            TaskExecutionDialog dlg = new TaskExecutionDialog(vm);
            vm.AutoCloseOnCompletion = true;
            bool? result = dlg.ShowDialog();
            if (!result.HasValue)
                return (true);

            return (result.Value);
        }
        #endregion // Public Methods
    }
    
} // LORVIVIO.Pipeline.Services namespace
