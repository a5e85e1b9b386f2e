using System;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// A task whose work is a delegate taking the context and a progress to report to.
    /// </summary>
    public class ActionTask : TaskBase
    {
        #region Member Data
        /// <summary>
        /// The work of the task.
        /// </summary>
        private readonly Action<ITaskContext, IProgress<TaskProgress>> _action;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public ActionTask(String name, Action<ITaskContext, IProgress<TaskProgress>> action)
            : base(name)
        {
            if (null == action)
                throw (new ArgumentNullException("action"));
            this._action = action;
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Runs the delegate.
        /// </summary>
        protected override void ExecuteCore(ITaskContext context)
        {
            this._action(context, new Reporter(this));
        }
        #endregion // Protected Methods
    }
}
