using System.ServiceModel;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// The proxy's connection events: a subscriber is told through its IConnectionEvents callback
    /// whenever a game connects to or disconnects from the proxy.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IConnectionEvents))]
    public interface IConnectionSubscriptionService : ISubscriptionService
    {
    } // IConnectionSubscriptionService

} // LORVIVIO.Rag.Contracts.Services namespace
