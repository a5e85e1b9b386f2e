using System;
using System.Linq;
using System.Threading.Tasks;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="Task"/>.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task; a task that ends by being cancelled returns normally, while any
        /// other failure still throws.
        /// </summary>
        public static void WaitIgnoreCancellation(this Task task)
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException ex) when (ex.Flatten().InnerExceptions.All(e => e is OperationCanceledException))
            {
            }
        }

    }
}
