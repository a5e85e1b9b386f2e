/*
 * Calls ActionUtilities.TryAction with actions that fail a set number of times. The tests check
 * the attempt count, the bool result and whether a thrown exception passes through.
 */
using System;
using System.Threading;
using LORVIVIO.TechArt.Utilities;
using Xunit;

namespace LORVIVIO.Tests.TechArt
{
    /// <summary>
    /// Retrying an action: attempts, pauses between them, and which exceptions are retried.
    /// </summary>
    public class ActionUtilitiesTests
    {
        [Fact]
        public void FailedAttemptIsRetriedAfterThePause()
        {
            int attempts = 0;
            bool result = ActionUtilities.TryAction(token =>
            {
                // The first call throws a TimeoutException while attempts is 1. The second call
                // returns normally, so the result is true after 2 of the 3 allowed attempts.
                if (++attempts < 2)
                    throw new TimeoutException("busy");
            }, "sync", null, null, 3, TimeSpan.FromMilliseconds(20));

            Assert.True(result);
            Assert.Equal(2, attempts);
        }

        [Fact]
        public void ActionThatHitsItsTimeoutEveryTimeGivesFalse()
        {
            int attempts = 0;
            bool result = ActionUtilities.TryAction(token =>
            {
                attempts++;
                // The action blocks until its token is cancelled and then throws
                // OperationCanceledException. With a 30 ms timeout, both allowed attempts end this
                // way and the result is false.
                token.WaitHandle.WaitOne();
                token.ThrowIfCancellationRequested();
            }, "wait", null, TimeSpan.FromMilliseconds(30), 2);

            Assert.False(result);
            Assert.Equal(2, attempts);
        }

        [Fact]
        public void ExceptionOutsideTheSuppressedListIsThrown()
        {
            // The suppressed list holds only TimeoutException, so the InvalidOperationException
            // escapes TryAction to the caller.
            Assert.Throws<InvalidOperationException>(() => ActionUtilities.TryAction(
                token => { throw new InvalidOperationException(); }, "bad", null, null, 3, null, new[] { typeof(TimeoutException) }));
        }
    }
}
