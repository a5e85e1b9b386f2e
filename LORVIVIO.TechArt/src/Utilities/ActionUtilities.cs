using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Utilities
{

    public static class ActionUtilities
    {
        #region Public Methods

        /// <summary>
        ///  Attempts to run an action. Note that passed in actions should pass
        /// the supplied <see cref="CancellationToken"/> into any appropriately
        /// cancellable task. The actionName is used for logging. This method will
        /// return true if the action does not timeout or throw an exception which hits
        /// the <paramref name="suppressExceptions"/>.
        /// </summary>
        public static bool TryAction(Action<CancellationToken> action, String actionName, ILog log = null, TimeSpan? timeOut = null, int numberOfAttempts = 1, TimeSpan? timeBetweenAttempts = null, Type[] suppressExceptions = null)
        {
            // With no timeout the token is never cancelled, so an action that ignores it or hangs
            // runs until it returns.
            if (timeOut == null)
            {
                timeOut = Timeout.InfiniteTimeSpan;
            }

            // numberOfAttempts of zero or less runs nothing and returns false.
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

                // Each attempt gets a fresh source, so one attempt's cancellation does not carry
                // into the next. The timeout is signalled only through the token; an action that
                // ignores it is not stopped.
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(timeOut.Value);

                Stopwatch stopwatch = Stopwatch.StartNew();
                try
                {
                    action(tokenSource.Token);
                    log?.Message($"Successfully ran [{actionName}] operation in [{stopwatch.ElapsedMilliseconds}ms].");
                    return (true);
                }
                catch (OperationCanceledException)
                {
                    log?.Warning($"[{actionName}] operation timed out after [{timeOut.Value.ToReadableStringShort()}].");
                }
                catch (Exception e)
                {
                    // With suppressExceptions null, every exception is logged and retried. With a
                    // list, only the exact listed types are retried and subclasses rethrow.
                    // Cancellation is caught earlier, so it is always retried.
                    if (suppressExceptions != null && !suppressExceptions.Contains(e.GetType()))
                    {
                        throw;
                    }

                    log?.Warning($"Exception when running [{actionName}] [{e.Message}]");
                }
            }

            return false;
        }

        #endregion // Public Methods
    }

} // LORVIVIO.TechArt namespace
