using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Services.Configuration.Exceptions;
using LORVIVIO.Services.Configuration.ServiceModel.Behaviors;

namespace LORVIVIO.Services.Configuration
{
    /// <summary>
    /// Helper methods that read optional settings from a server's environment.
    /// </summary>
    public static class IServerExtensions
    {
        // Environment keys
        private const String DefaultUriSchemeEnvironmentKey = "$(default_uri_scheme)";

        /// <summary>
        /// Get default URI scheme from the server's environment.
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public static string GetDefaultUriScheme(this IServer server)
        {
            // A missing key is not an error here, so both ways a failed lookup can show up are
            // turned into null.
            try
            {
                // Try to environment substitute our default expanded uri
                // value.
                String uriScheme = server.Environment.Subst(DefaultUriSchemeEnvironmentKey);

                // If the substitution call failed it will return us our
                // input key.
                if (DefaultUriSchemeEnvironmentKey == uriScheme)
                    return (null);

                // At this point the key was substituted, so this is the configured scheme.
                return (uriScheme);
            }
            catch (ConfigurationException)
            {
                // Swallow - key is not required.
                return (null);
            }
        }

        /// <summary>
        /// Create a channel factory for the server's service of contract
        /// <typeparamref name="TChannel"/> (or of the contract it derives from), through its
        /// first endpoint of the given URI scheme, with the endpoint behaviours the service
        /// hosts add (custom, logging, version validating) on the client side.
        /// </summary>
        public static ChannelFactory<TChannel> CreateChannelFactory<TChannel>(this IServer server, String uriScheme, ILog log)
            where TChannel : class
        {
            IService service = server.GetService<TChannel>();
            if (service == null)
                throw new ServiceTypeNotFoundException("Missing service configuration.", typeof(TChannel).FullName);

            ServiceEndpoint configuredEndpoint = service.GetEndpoint(uriScheme);
            ContractDescription contract = ContractDescription.GetContract(typeof(TChannel));
            ServiceEndpoint endpoint = new ServiceEndpoint(contract, configuredEndpoint.Binding, configuredEndpoint.Address);
            // Behaviours the configuration gives the endpoint (and that a host in this process
            // may have added to it) are kept; each of the three is added when missing.
            foreach (IEndpointBehavior behaviour in configuredEndpoint.EndpointBehaviors)
                endpoint.EndpointBehaviors.Add(behaviour);
            if (!endpoint.EndpointBehaviors.Contains(typeof(CustomEndpointBehavior)))
                endpoint.EndpointBehaviors.Add(new CustomEndpointBehavior());
            if (!endpoint.EndpointBehaviors.Contains(typeof(LoggingEndpointBehavior)))
                endpoint.EndpointBehaviors.Add(new LoggingEndpointBehavior(log));
            if (!endpoint.EndpointBehaviors.Contains(typeof(VersionValidatingBehavior)))
            {
                ServiceModel.Contracts.Version version = new ServiceModel.Contracts.Version(typeof(TChannel).Assembly.GetName().Version);
                endpoint.EndpointBehaviors.Add(new VersionValidatingBehavior(log, version));
            }

            return (new ChannelFactory<TChannel>(endpoint));
        }
    }
}
