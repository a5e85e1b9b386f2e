using System;
using System.Collections.Generic;
using System.ServiceModel.Description;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// A service (host) of a server: its contract, endpoints and service behaviours.
    /// </summary>
    public interface IService
    {
        #region Properties
        /// <summary>
        /// Service contract type.
        /// </summary>
        Type ContractType { get; }

        /// <summary>
        /// Service endpoints.
        /// </summary>
        IEnumerable<ServiceEndpoint> Endpoints { get; }

        /// <summary>
        /// Identifier of this service instance.
        /// </summary>
        Guid InstanceId { get; }

        /// <summary>
        /// Service name.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Service behaviours.
        /// </summary>
        IEnumerable<IServiceBehavior> ServiceBehaviours { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Return the first endpoint using a URI scheme (e.g. "http", "net.tcp").
        /// </summary>
        ServiceEndpoint GetEndpoint(String uriScheme);

        /// <summary>
        /// Remove an endpoint.
        /// </summary>
        void RemoveEndpoint(ServiceEndpoint endpoint);
        #endregion // Methods
    }

} // LORVIVIO.Services.Configuration namespace
