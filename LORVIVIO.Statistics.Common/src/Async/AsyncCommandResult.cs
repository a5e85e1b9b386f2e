using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Async
{
    /// <summary>
    /// State of a command run in the background, as the server hands it to its clients.
    /// </summary>
    [DataContract]
    public class AsyncCommandResult : IAsyncCommandResult
    {
        #region Properties
        [DataMember]
        public Guid TaskIdentifier { get; private set; }

        [DataMember]
        public double Progress { get; set; }

        [DataMember]
        public String Message { get; set; }

        [DataMember]
        public Object Result { get; set; }

        [DataMember]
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
} // LORVIVIO.Statistics.Common.Async namespace
