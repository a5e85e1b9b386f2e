using System;
using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Data;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// A game's remote console.
    /// </summary>
    [ServiceContract]
    public interface IConsoleService
    {
        /// <summary>
        /// Execute the specified command on the remote console.
        /// </summary>
        [OperationContract]
        ConsoleCommandResponse ExecuteCommand(String fullCommand);
    } // IConsoleService

} // LORVIVIO.Rag.Contracts.Services namespace
