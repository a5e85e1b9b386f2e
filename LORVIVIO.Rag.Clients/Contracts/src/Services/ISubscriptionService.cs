using System.ServiceModel;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// Starts and stops the events a duplex service sends back to its caller.
    /// </summary>
    [ServiceContract]
    public interface ISubscriptionService
    {
        /// <summary>
        /// Subscribes to the remote events.
        /// </summary>
        [OperationContract]
        void Subscribe();

        /// <summary>
        /// Unsubscribes to the remote events.
        /// </summary>
        [OperationContract]
        void Unsubscribe();
    } // ISubscriptionService

} // LORVIVIO.Rag.Contracts.Services namespace
