using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Data;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// Callback of IConnectionSubscriptionService: what a subscriber is told about games.
    /// </summary>
    public interface IConnectionEvents
    {
        /// <summary>
        /// A game connected to the proxy.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnGameConnected(GameConnection connection);

        /// <summary>
        /// A game disconnected from the proxy.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnGameDisconnected(GameConnection connection);
    } // IConnectionEvents

} // LORVIVIO.Rag.Contracts.Services namespace
