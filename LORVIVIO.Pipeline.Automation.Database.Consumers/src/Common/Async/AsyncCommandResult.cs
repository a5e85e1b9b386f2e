using System;

namespace LORVIVIO.Pipeline.Automation.Database.Common.Async
{
    /// <summary>
    /// State of a command run in the background.
    /// </summary>
    public class AsyncCommandResult : IAsyncCommandResult
    {
        #region Properties
        public Guid TaskIdentifier { get; private set; }

        public double Progress { get; set; }

        public String Message { get; set; }

        public Object Result { get; set; }

        public String Exception { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; for a new background task.
        /// </summary>
        public AsyncCommandResult(Guid taskIdentifier)
        {
            this.TaskIdentifier = taskIdentifier;
        }
        #endregion // Constructor(s)
    } // AsyncCommandResult
} // LORVIVIO.Pipeline.Automation.Database.Common.Async
