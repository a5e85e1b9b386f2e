using System.Runtime.Serialization;

namespace LORVIVIO.Rag.Contracts.Data
{
    /// <summary>
    /// How a console command ended.
    /// </summary>
    [DataContract]
    public enum ConsoleCommandExecutionState
    {
        /// <summary>
        /// The command ran; its output is in the response.
        /// </summary>
        [EnumMember]
        Completed,

        /// <summary>
        /// The command failed.
        /// </summary>
        [EnumMember]
        Errored,

        /// <summary>
        /// The game did not answer in time.
        /// </summary>
        [EnumMember]
        Timedout
    } // ConsoleCommandExecutionState

} // LORVIVIO.Rag.Contracts.Data namespace
