using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Services.GameConnection.Contracts.DataContracts;

namespace LORVIVIO.Services.GameConnection.Contracts.ServiceContracts
{
    /// <summary>
    /// Service that lists the game instances connected to the RAG proxy of the machine it runs on.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(DataContracts.GameConnection))]
    public interface IGameConnectionService
    {
        /// <summary>
        /// Returns the game instances currently connected.
        /// </summary>
        [OperationContract]
        IEnumerable<IGameConnection> GetGameConnections();
    } // IGameConnectionService
} // LORVIVIO.Services.GameConnection.Contracts.ServiceContracts namespace
