using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Rag.Contracts.Data
{
    /// <summary>
    /// What the game's console answered to one command.
    /// </summary>
    [DataContract]
    public class ConsoleCommandResponse
    {
        #region Properties
        /// <summary>
        /// How the command ended.
        /// </summary>
        [DataMember]
        public ConsoleCommandExecutionState State { get; set; }

        /// <summary>
        /// The console's output for the command.
        /// </summary>
        [DataMember]
        public String Response { get; set; }

        /// <summary>
        /// What went wrong, when the command errored or timed out.
        /// </summary>
        [DataMember]
        public String ExceptionDetails { get; set; }
        #endregion // Properties
    } // ConsoleCommandResponse

} // LORVIVIO.Rag.Contracts.Data namespace
