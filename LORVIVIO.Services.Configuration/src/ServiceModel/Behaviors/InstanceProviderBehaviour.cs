/*
 * Makes every ordinary endpoint of a WCF service host use one given instance provider. When the
 * host applies its dispatch behaviours, ApplyDispatchBehavior visits each channel dispatcher and
 * each endpoint on it, and assigns the provider passed to the constructor. The binding-parameter
 * and validation steps do nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace LORVIVIO.Services.Configuration.ServiceModel.Behaviors
{

    /// <summary>
    /// Makes every endpoint of a service create its service objects through an instance provider.
    /// </summary>
    public class InstanceProviderBehaviour : IServiceBehavior
    {
        #region Member Data
        /// <summary>
        /// The same object is set on every endpoint, so any state it keeps is shared by all of
        /// them.
        /// </summary>
        private readonly IInstanceProvider _instanceProvider;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying the instance provider.
        /// </summary>
        public InstanceProviderBehaviour(IInstanceProvider instanceProvider)
        {
            // Throws on null here, so ApplyDispatchBehavior never assigns a null provider.
            this._instanceProvider = instanceProvider ?? throw new ArgumentNullException(nameof(instanceProvider));
        }
        #endregion // Constructor(s)

        #region IServiceBehavior Implementation
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                // Channel dispatchers of other kinds have no endpoint list, so they are skipped.
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                if (channelDispatcher == null)
                    continue;

                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    // System endpoints keep the provider WCF gave them; only the service's own
                    // endpoints are changed.
                    if (!endpointDispatcher.IsSystemEndpoint)
                        endpointDispatcher.DispatchRuntime.InstanceProvider = this._instanceProvider;
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
        #endregion // IServiceBehavior Implementation
    }

} // LORVIVIO.Services.Configuration.ServiceModel.Behaviors namespace
