using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Utilities
{

    public static class FuncUtilities
    {
        /// <summary>
        /// Attempts to run a function. Note that passed in functions should pass
        /// the supplied <see cref="CancellationToken"/> into any appropriately
        /// cancellable task. The actionName is used for logging. This method will
        /// return the function's result if it returns within the <paramref name="timeOut"/> and
        /// does not throw an exception which hits the <paramref name="suppressExceptions"/>;
        /// otherwise the default value is returned.
        /// </summary>
        public static TResult TryFunc<TResult>(Func<CancellationToken, TResult> func, String actionName, ILog log, TimeSpan? timeOut = null, int numberOfAttempts = 1, TimeSpan? timeBetweenAttempts = null, Type[] suppressExceptions = null)
        {
            // Unlike TryAction, a missing timeout means five minutes rather than none.
            if (timeOut == null)
            {
                timeOut = TimeSpan.FromMinutes(5);
            }

            // numberOfAttempts of zero or less never calls func and returns the default.
            for (int attemptCount = 0; attemptCount < numberOfAttempts; attemptCount++)
            {
                if (attemptCount > 0)
                {
                    if (timeBetweenAttempts != null)
                    {
                        log?.Message($"Reattempting in {timeBetweenAttempts.Value.ToReadableStringShort()}.");
                        Thread.Sleep(timeBetweenAttempts.Value);
                    }
                    else
                    {
                        log?.Message("Reattempting");
                    }
                }

                // Each attempt gets a fresh source so cancellation does not carry over. A func
                // that ignores the token is not stopped by the timeout.
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(timeOut.Value);

                Stopwatch stopwatch = Stopwatch.StartNew();
                try
                {
                    TResult result = func(tokenSource.Token);
                    log?.Message($"Successfully ran [{actionName}] operation in [{stopwatch.ElapsedMilliseconds}ms].");
                    return (result);
                }
                catch (OperationCanceledException)
                {
                    log?.Warning($"[{actionName}] operation timed out after [{timeOut.Value.ToReadableStringShort()}].");
                }
                catch (Exception e)
                {
                    // With suppressExceptions null, every exception is logged and retried.
                    // Otherwise only the exact listed types are, and cancellation is always
                    // retried.
                    if (suppressExceptions != null && !suppressExceptions.Contains(e.GetType()))
                    {
                        throw;
                    }

                    log?.Warning($"Exception when running [{actionName}] [{e.Message}]");
                }
            }

            // Failure returns default(TResult), such as 0 or null, which callers cannot tell apart
            // from a func that returned that value.
            return (default);
        }
    }

} // LORVIVIO.TechArt namespace
