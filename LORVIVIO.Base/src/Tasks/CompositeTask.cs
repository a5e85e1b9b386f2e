using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// A task made of sub-tasks run one after the other with the same context. Each sub-task takes
    /// a share of the progress in proportion to its weight.
    /// </summary>
    public class CompositeTask : TaskBase
    {
        #region Member Data
        /// <summary>
        /// Sub-tasks in execution order.
        /// </summary>
        private readonly List<ITask> _subTasks;

        /// <summary>
        /// Weights of the sub-tasks, by index.
        /// </summary>
        private readonly List<double> _weights;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Sub-tasks in execution order.
        /// </summary>
        public IReadOnlyList<ITask> SubTasks
        {
            get { return (this._subTasks); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public CompositeTask(String name)
            : base(name)
        {
            this._subTasks = new List<ITask>();
            this._weights = new List<double>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Appends a sub-task; its weight sets its share of this task's progress.
        /// </summary>
        public void AddSubTask(ITask task, double weight = 1.0)
        {
            if (null == task)
                throw (new ArgumentNullException("task"));
            if (weight < 0.0)
                throw (new ArgumentOutOfRangeException("weight"));
            this._subTasks.Add(task);
            this._weights.Add(weight);
        }

        /// <summary>
        /// Resets this task and its sub-tasks.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            foreach (ITask task in this._subTasks)
                task.Reset();
        }
        #endregion // Controller Methods

        #region Protected Methods
        /// <summary>
        /// Runs the sub-tasks in order; stops at the first one that faults or is cancelled.
        /// </summary>
        protected override void ExecuteCore(ITaskContext context)
        {
            double totalWeight = this._weights.Sum();
            double done = 0.0;
            for (int index = 0; index < this._subTasks.Count; ++index)
            {
                context.Token.ThrowIfCancellationRequested();

                ITask task = this._subTasks[index];
                double share = (totalWeight > 0.0) ? this._weights[index] / totalWeight : 0.0;
                double current = 0.0;
                double start = done;
                Action<TaskProgress> follow = (value) =>
                {
                    current = value.Relative ? current + value.Progress : value.Progress;
                    this.ReportProgress(new TaskProgress(start + current * share, value.Message));
                };

                TaskBase taskBase = task as TaskBase;
                if (null != taskBase)
                    taskBase.ProgressReported += follow;
                try
                {
                    task.Execute(context);
                }
                finally
                {
                    if (null != taskBase)
                        taskBase.ProgressReported -= follow;
                }

                if (TaskStatus.Faulted == task.Status)
                    ExceptionDispatchInfo.Capture(task.Exception).Throw();
                if (TaskStatus.Cancelled == task.Status)
                    throw (new OperationCanceledException(context.Token));

                done += share;
                this.ReportProgress(new TaskProgress(done, task.Name));
            }
        }
        #endregion // Protected Methods
    }
}
