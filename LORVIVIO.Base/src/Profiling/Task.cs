/*
 * Times a named unit of work from construction until Stop and links tasks into a tree.
 * AddChildTask sets the child's Parent and adds the child to this task's list, which is created on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace LORVIVIO.Base.Profiling
{
    [Obsolete("Use Universal Log profiling messages.")]
    internal class Task :
        ITask
    {
        #region Member Data
        private Stopwatch stopwatch_;

        /// <summary>
        /// Stays null until the first AddChildTask call, so Children returns null rather than an
        /// empty sequence for a task with no children.
        /// </summary>
        private List<Task> childTasks_;
        #endregion // Member Data

        #region Properties
        internal String Name
        {
            get;
            private set;
        }

        internal Task Parent
        {
            get;
            private set;
        }

        internal IEnumerable<Task> Children
        {
            get
            {
                return (this.childTasks_);
            }
        }

        /// <summary>
        /// Reads the running stopwatch, so the value keeps rising until Stop is called and then
        /// stays fixed.
        /// </summary>
        internal long ElapsedMilliseconds
        {
            get
            {
                return (this.stopwatch_.ElapsedMilliseconds);
            }
        }
        #endregion // Properties

        #region Constructor(s)
        internal Task(String name)
        {
            this.Name = name;
            // Timing starts when the task is constructed; no separate start call is needed.
            this.stopwatch_ = Stopwatch.StartNew();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public void Stop()
        {
            this.stopwatch_.Stop();
        }
        #endregion // Controller Methods

        #region Task Methods
        /// <summary>
        /// Adding the same child twice puts it in the list twice.
        /// </summary>
        internal void AddChildTask(Task childTask)
        {
            childTask.Parent = this;
            if (null == this.childTasks_)
                this.childTasks_ = new List<Task>();

            this.childTasks_.Add(childTask);
        }
        #endregion // Task Methods
    }

} // LORVIVIO.Base.Profiling namespace
