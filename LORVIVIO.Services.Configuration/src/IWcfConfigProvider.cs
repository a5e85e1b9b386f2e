using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// Provides the WCF bindings and behaviours named by a services configuration.
    /// </summary>
    public interface IWcfConfigProvider
    {
        /// <summary>
        /// Binding of a type (e.g. "basicHttpBinding") and configuration name.
        /// </summary>
        Binding GetBinding(String type, String configuration);

        /// <summary>
        /// Endpoint behaviours of a behaviour configuration (none for an empty name).
        /// </summary>
        IEnumerable<IEndpointBehavior> GetEndpointBehaviours(String configuration);

        /// <summary>
        /// Service behaviours of a behaviour configuration (none for an empty name).
        /// </summary>
        IEnumerable<IServiceBehavior> GetServiceBehaviours(String configuration);
    }

} // LORVIVIO.Services.Configuration namespace
