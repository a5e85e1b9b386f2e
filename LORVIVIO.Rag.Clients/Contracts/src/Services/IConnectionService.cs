using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Data;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// The RAG proxy's list of the games connected to it.
    /// </summary>
    [ServiceContract]
    public interface IConnectionService
    {
        /// <summary>
        /// Gets all the available game connections.
        /// </summary>
        [OperationContract]
        IEnumerable<GameConnection> GetGameConnections();
    } // IConnectionService

} // LORVIVIO.Rag.Contracts.Services namespace
