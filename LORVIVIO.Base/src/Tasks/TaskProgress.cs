using System;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// A progress update of a task: a fraction of the task's work (0 to 1) and a message.
    /// </summary>
    public class TaskProgress
    {
        #region Properties
        /// <summary>
        /// Fraction of the task's work; the amount just done when <see cref="Relative"/> is true,
        /// else the amount done so far.
        /// </summary>
        public double Progress
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether <see cref="Progress"/> adds to the progress so far rather than replacing it.
        /// </summary>
        public bool Relative
        {
            get;
            private set;
        }

        /// <summary>
        /// Message describing the current step.
        /// </summary>
        public String Message
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Progress so far (absolute).
        /// </summary>
        public TaskProgress(double progress, String message)
            : this(progress, false, message)
        {
        }

        /// <summary>
        /// Progress so far, or the amount just done when relative is true.
        /// </summary>
        public TaskProgress(double progress, bool relative, String message)
        {
            this.Progress = progress;
            this.Relative = relative;
            this.Message = message;
        }
        #endregion // Constructor(s)
    }
}
