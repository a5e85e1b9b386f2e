/*
 * Builds CompositeTask and ActionTask instances, runs them through Execute or ExecuteAsync with a
 * TaskContext, and checks status, return values, progress and exceptions. Progress<T> captures the
 * SynchronizationContext that is current when it is made, so tasks whose progress is recorded are
 * created inside WithInlineContext. Record then sees every report synchronously and in order.
 * Sub-tasks share one context, which is how the second action reads the return value of the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORVIVIO.Base.Tasks;
using Xunit;
using TaskStatus = LORVIVIO.Base.Tasks.TaskStatus;

namespace LORVIVIO.Tests.Base.Tasks
{
    /// <summary>
    /// Report generation tasks: composite tasks of weighted action tasks, as the reports build them.
    /// </summary>
    public class TaskTests
    {
        /// <summary>
        /// Runs posted callbacks at once, so progress events arrive in order on the calling thread.
        /// </summary>
        private sealed class InlineContext : SynchronizationContext
        {
            /// <summary>
            /// Calling the delegate directly instead of queuing it keeps each report on the
            /// reporting thread, so the list is complete when Execute returns.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        /// <summary>
        /// The cast to Progress&lt;TaskProgress&gt; is needed because only that type exposes
        /// ProgressChanged. The handler collects every report in arrival order.
        /// </summary>
        private static List<TaskProgress> Record(ITask task)
        {
            List<TaskProgress> reports = new List<TaskProgress>();
            ((Progress<TaskProgress>)task.Progress).ProgressChanged += (sender, value) => reports.Add(value);
            return reports;
        }

        private static T WithInlineContext<T>(Func<T> create)
        {
            // The previous context is restored in finally, so later code on this thread does not
            // keep running callbacks inline.
            SynchronizationContext saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            try
            {
                return create();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(saved);
            }
        }

        [Fact]
        public void CompositeRunsSubTasksInOrderAndScalesTheirProgress()
        {
            CompositeTask task = WithInlineContext(() => new CompositeTask("Generate Report"));
            // The first sub-task has weight 3.0 and the second uses the default. The expected
            // values show that the default counts as 1, for a total of 4.
            task.AddSubTask(new ActionTask("Loading data", (context, progress) =>
            {
                // Both reports are relative halves, so the sub-task goes to 0.5 and then 1.0.
                // Scaled by 3/4, these become 0.375 and 0.75 overall.
                progress.Report(new TaskProgress(0.5, true, "half"));
                progress.Report(new TaskProgress(0.5, true, "all"));
                context.ReturnValue = 21;
            }), 3.0);
            task.AddSubTask(new ActionTask("Generating report", (context, progress) =>
            {
                // An absolute 0.5 in the second sub-task maps to 0.75 + 0.5 × 1/4 = 0.875.
                progress.Report(new TaskProgress(0.5, "writing"));
                // Reads the 21 left in the shared context by the first sub-task and doubles it to
                // 42.
                context.ReturnValue = (int)context.ReturnValue * 2;
            }));
            List<TaskProgress> reports = Record(task);
            ITaskContext taskContext = new TaskContext();

            task.Execute(taskContext);

            Assert.Equal(TaskStatus.Completed, task.Status);
            Assert.Equal(42, taskContext.ReturnValue);
            // 0.75 appears twice because one more report at that value comes between the
            // sub-tasks, before the writing report. The final 1.0 arrives at completion.
            Assert.Equal(new[] { 0.375, 0.75, 0.75, 0.875, 1.0 }, reports.Select(r => r.Progress).ToArray());
            // The composite passes on absolute overall values, even when a sub-task reported
            // relative steps.
            Assert.All(reports, r => Assert.False(r.Relative));
            Assert.Equal("writing", reports[3].Message);
        }

        [Fact]
        public void FaultedSubTaskStopsTheChain()
        {
            bool secondRan = false;
            CompositeTask task = new CompositeTask("Generate Report");
            // The exception is stored as the composite's Exception and does not escape Execute.
            task.AddSubTask(new ActionTask("Loading data", (context, progress) => { throw new InvalidOperationException("no data"); }));
            task.AddSubTask(new ActionTask("Generating report", (context, progress) => secondRan = true));
            TaskCompletedEventArgs completed = null;
            task.OnTaskCompleted += (sender, e) => completed = e;

            task.Execute(new TaskContext());

            Assert.False(secondRan);
            Assert.Equal(TaskStatus.Faulted, task.Status);
            Assert.Equal("no data", task.Exception.Message);
            Assert.Equal(TaskStatus.Faulted, task.SubTasks[0].Status);
            // The second sub-task never started, so it stays Pending.
            Assert.Equal(TaskStatus.Pending, task.SubTasks[1].Status);
            Assert.Equal(TaskStatus.Faulted, completed.Status);
            // OnTaskCompleted hands out the same exception instance that the task stores.
            Assert.Same(task.Exception, completed.Exception);
        }

        [Fact]
        public void CancelledContextStopsBeforeTheWork()
        {
            bool ran = false;
            ActionTask task = new ActionTask("Syncing data", (context, progress) => ran = true);
            CancellationTokenSource cts = new CancellationTokenSource();
            cts.Cancel();

            // The token is already cancelled, so the action is skipped, the status becomes
            // Cancelled and no exception is stored.
            task.Execute(new TaskContext(cts.Token));

            Assert.False(ran);
            Assert.Equal(TaskStatus.Cancelled, task.Status);
            Assert.Null(task.Exception);
        }

        [Fact]
        public async System.Threading.Tasks.Task TaskRunsAgainOnlyAfterReset()
        {
            int runs = 0;
            CompositeTask task = new CompositeTask("Generate Report");
            task.AddSubTask(new ActionTask("Count", (context, progress) => ++runs));

            await task.ExecuteAsync(new TaskContext());
            // A finished task throws on a second run. After Reset it can run again, and its
            // sub-task completes a second time.
            Assert.Throws<InvalidOperationException>(() => task.Execute(new TaskContext()));
            task.Reset();
            task.Execute(new TaskContext());

            Assert.Equal(2, runs);
            Assert.Equal(TaskStatus.Completed, task.SubTasks[0].Status);
        }

        [Fact]
        public void TaskThatDoesNotReportProgressStaysSilent()
        {
            ActionTask task = WithInlineContext(() => new ActionTask("Quiet", (context, progress) => progress.Report(new TaskProgress(1.0, "done"))));
            // ReportsProgress is switched off after construction but before Execute. The action
            // still reports, yet nothing reaches the handler.
            task.ReportsProgress = false;
            List<TaskProgress> reports = Record(task);

            task.Execute(new TaskContext());

            Assert.Empty(reports);
            Assert.Equal(TaskStatus.Completed, task.Status);
        }
    }
}
