/*
 * Moves work onto the thread pool and exposes its outcome as a Task. IterateAsync queues one work
 * item that walks the collection in order and reports progress before each item. At the end it
 * sets a TaskCompletionSource task to cancelled, faulted or successful. The ToTask overloads pass
 * straight to Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LORVIVIO.TechArt.Utilities
{
    /// <summary>
    /// A collection of static helper functions for dealing with threads, tasks, and other parallel capabilities.
    /// </summary>
    public static class ThreadingUtilities
    {
        /// <summary>
        /// Iterates asynchronously over a collection and applies an action against it.
        /// </summary>
        public static Task IterateAsync<T>(
            IEnumerable<T> collection,
            Action<T> action,
            Func<T, string> messageFunc,
            IProgress<ProgressInfo> progress,
            IEnumerable<Type> permissableExceptions = null,
            CancellationToken cancellationToken = default)
        {
            // Null means no exception type is tolerated; the check below compares exact types, so
            // subclasses of a listed type are rethrown.
            permissableExceptions = permissableExceptions ?? Enumerable.Empty<Type>();
            var tcs = new TaskCompletionSource<bool>();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // Percent per item: with 4 items this is 25, so the reports read 0, 25, 50 and
                    // 75, and 100 is never reported. An empty collection gives infinity here, but
                    // the loop never runs and the task succeeds.
                    var percentageDenominator = ((double) 100)/collection.Count();
                    var exceptionsThrown = new List<Exception>();
                    int i = 0;
                    foreach (var item in collection)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        try
                        {
                            if (progress != null)
                            {
                                var message = messageFunc(item);
                                var percentage = (float)percentageDenominator * i;
                                var progressInfo = new ProgressInfo(percentage, message);
                                progress.Report(progressInfo);
                            }

                            action(item);
                            // i advances only after the action succeeds, so an item that threw a
                            // tolerated exception does not move the reported percentage.
                            ++i;

                        }
                        catch (Exception ex)
                        {
                            if (permissableExceptions.Contains(ex.GetType()))
                                exceptionsThrown.Add(ex);
                            else
                                throw;
                        }
                        
                    }

                    // Cancellation is checked first, so a cancelled run ends as cancelled even
                    // when tolerated exceptions were collected.
                    if (cancellationToken.IsCancellationRequested)
                        tcs.SetCanceled();
                    else if (exceptionsThrown.Any())
                        tcs.SetException(exceptionsThrown);
                    else
                        tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    // A non-tolerated exception from any item lands here and faults the task with
                    // that exception alone, dropping any tolerated ones collected earlier.
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }

        public static Task ToTask(Action action)
        {
            return Task.Run(action);
        }

        public static Task<T> ToTask<T>(Func<T> function)
        {
            return Task.Run(function);
        }
    }
}
