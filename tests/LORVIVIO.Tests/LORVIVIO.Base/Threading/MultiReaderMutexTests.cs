/*
 * Holds a reader lock on a MultiReaderMutex from another task and shows that a writer on the same
 * id gives up with TimeoutException. It then shows that a writer succeeds once the reader has
 * released. The GUID in the id keeps the lock apart from any other run. The LogFactory collection
 * keeps this test from running alongside others that use the process-wide factory.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Threading;
using Xunit;

namespace LORVIVIO.Tests.Base.Threading
{
    /// <summary>
    /// The multi reader, single writer lock. Its log comes from LogFactory, which is process wide.
    /// </summary>
    [Collection("LogFactory")]
    public class MultiReaderMutexTests
    {
        [Fact]
        public void WriterThatTimesOutLeavesTheLockFree()
        {
            ILog log = LogFactory.CreateUniversalLog("MultiReaderMutexTests");
            String id = "MultiReaderMutexTests." + Guid.NewGuid().ToString("N");
            using (ManualResetEvent held = new ManualResetEvent(false))
            using (ManualResetEvent release = new ManualResetEvent(false))
            {
                Task reader = Task.Run(() =>
                {
                    using (new MultiReaderMutex(log, id, MultiReaderMutex.LockType.Reader))
                    {
                        held.Set();
                        release.WaitOne();
                    }
                });
                // Waiting for held guarantees that the reader owns the lock before the writer
                // tries.
                Assert.True(held.WaitOne(10000));
                // While the reader is still inside its using block, the writer with the smaller
                // final argument throws instead of getting in.
                Assert.Throws<TimeoutException>(() => new MultiReaderMutex(log, id, MultiReaderMutex.LockType.Writer, 100, 500).Dispose());
                release.Set();
                reader.Wait();
            }

            // A writer with the same id now gets the lock, so the timed-out attempt did not keep
            // it blocked.
            Task writer = Task.Run(() => new MultiReaderMutex(log, id, MultiReaderMutex.LockType.Writer, 100, 3000).Dispose());
            writer.Wait();
        }
    }
}
