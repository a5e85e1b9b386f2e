/*
 * A duplex WCF client for connection events: the callback object given to the constructor receives
 * calls the service pushes back over the same channel, while Subscribe and Unsubscribe forward to
 * the service to start and stop that flow.
 */
using System;
using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Services;

namespace LORVIVIO.Rag.Clients
{
    public class ConnectionSubscriptionClient : DuplexClientBase<IConnectionSubscriptionService>, IConnectionSubscriptionService, ISubscriptionService
    {

        #region Constructor(s)

        /// <summary>
        /// The callback instance receives incoming event calls, so it has to stay usable while the
        /// client is open.
        /// </summary>
        public ConnectionSubscriptionClient(IConnectionEvents callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        #endregion // Constructor(s)

        #region ISubscriptionService Interface Methods

        /// <summary>
        /// Subscribes to the remote events.
        /// </summary>
        public void Subscribe()
        {
            // RagClientFactory builds this client with an unlimited receive timeout, so idle gaps
            // between events do not end the subscription.
            this.Channel.Subscribe();
        }

        /// <summary>
        /// Unsubscribes to the remote events.
        /// </summary>
        public void Unsubscribe()
        {
            this.Channel.Unsubscribe();
        }

        #endregion // ISubscriptionService Interface Methods

    } // ConnectionSubscriptionClient

} // LORVIVIO.Rag.Clients namespace
