using System.Threading;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// Context passed down to the tasks of a chain during execution.
    /// </summary>
    public class TaskContext : ITaskContext
    {
        #region Properties
        /// <summary>
        /// Token the tasks check for cancellation.
        /// </summary>
        public CancellationToken Token
        {
            get;
            private set;
        }

        /// <summary>
        /// The argument that is passed to the first task in the chain.
        /// </summary>
        public object Argument
        {
            get;
            set;
        }

        /// <summary>
        /// The return value of the previous task in the chain.
        /// </summary>
        public object ReturnValue
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A context that is never cancelled.
        /// </summary>
        public TaskContext()
            : this(CancellationToken.None)
        {
        }

        /// <summary>
        /// A context cancelled through the given token.
        /// </summary>
        public TaskContext(CancellationToken token)
        {
            this.Token = token;
        }
        #endregion // Constructor(s)
    }
}
