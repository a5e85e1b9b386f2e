/*
 * Runs a task without awaiting it at the call site; any exception goes to the optional handler and
 * is otherwise dropped.
 */
using System;
using System.Threading.Tasks;

namespace LORVIVIO.Base.Threading
{
    public static class TaskExtensions
    {
        public static async void FireAndForget(this Task task, IErrorHandler errorHandler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                errorHandler?.HandleError(ex);
            }
        }
    }
}
