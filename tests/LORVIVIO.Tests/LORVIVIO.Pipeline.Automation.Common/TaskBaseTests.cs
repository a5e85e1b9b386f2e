/*
 * Checks that when two threads dequeue at once, TaskBase's job queue gives its last job to only
 * one of them. QueueTask exposes m_Jobs and DequeueJob. The test locks that queue object and
 * starts a second thread, which blocks on it. The main thread dequeues while still holding the
 * lock, then releases it, and the other thread finds the queue empty.
 */
using System;
using System.Threading;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.AutomationCommon
{
    [Collection("RS_TOOLSROOT")]
    public class TaskBaseTests
    {
        /// <summary>
        /// A task of the project's configuration whose job queue two threads take from.
        /// </summary>
        private class QueueTask : TaskBase
        {
            public QueueTask()
                : base("Queue Test", "Queue test task.", CapabilityType.ProcessBuilder,
                    new CommandOptions(ToolsRoot.Config, new String[0], new LongOption[0]))
            {
            }

            public object Queue
            {
                get { return m_Jobs; }
            }

            public IJob Dequeue()
            {
                return DequeueJob();
            }

            public override void Update()
            {
            }

            public override TaskStatus Status()
            {
                return null;
            }
        }

        [Fact]
        public void TwoWorkersTakingTheLastJobGetItOnceAndNothing()
        {
            QueueTask task = new QueueTask();
            IJob job = new Job(ToolsRoot.Config.Project.DefaultBranch, CapabilityType.ProcessBuilder, new[] { "//depot/a.txt" });
            task.EnqueueJob(job);

            IJob first = null, second = null;
            Exception error = null;
            Thread other = new Thread(() =>
            {
                try { second = task.Dequeue(); }
                catch (Exception ex) { error = ex; }
            });
            // The other worker comes while this one holds the queue, and waits for it.
            lock (task.Queue)
            {
                other.Start();
                // WaitSleepJoin is a flag, so it is tested bitwise. The loop waits until the other
                // thread is blocked; without it, this thread could dequeue before the other had
                // even started, and no contention would be tested.
                while (0 == (other.ThreadState & ThreadState.WaitSleepJoin))
                    Thread.Sleep(10);
                first = task.Dequeue();
            }
            other.Join();

            // An empty queue must give null to the late worker, not throw, so the captured error
            // has to stay null.
            Assert.Null(error);
            Assert.Same(job, first);
            Assert.Null(second);
        }
    }
}
