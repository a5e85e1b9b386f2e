using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Configuration.Services;

namespace LORVIVIO.Services.Common.Clients
{

    /// <summary>
    /// WCF client of a service contract <typeparamref name="T"/>, reaching the service either at
    /// a service host from the configuration or at an explicit binding and address.
    /// </summary>
    /// <remarks>
    /// From a service host the client uses basic HTTP at
    /// "http://{Address}:{HttpPort}/{service name}", where the service name is the contract
    /// interface name without its leading "I" and trailing "Async" (IJobDatabaseService:
    /// "JobDatabaseService").
    /// </remarks>
    public abstract class ConfigAwareClient<T> : ClientBase<T> where T : class
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; from a service host configuration.
        /// </summary>
        protected ConfigAwareClient(IServiceHostConfig config)
            : base(new BasicHttpBinding(), CreateEndpointAddress(config))
        {
        }

        /// <summary>
        /// Constructor; from an explicit binding and address.
        /// </summary>
        protected ConfigAwareClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Name of the service of contract <typeparamref name="T"/>.
        /// </summary>
        private static String ServiceName
        {
            get
            {
                String name = typeof(T).Name;
                if (name.Length > 1 && name[0] == 'I' && Char.IsUpper(name[1]))
                    name = name.Substring(1);
                if (name.EndsWith("Async", StringComparison.Ordinal))
                    name = name.Substring(0, name.Length - "Async".Length);
                return (name);
            }
        }

        private static EndpointAddress CreateEndpointAddress(IServiceHostConfig config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            UriBuilder uri = new UriBuilder(Uri.UriSchemeHttp, config.Address, config.HttpPort, ServiceName);
            return (new EndpointAddress(uri.Uri));
        }
        #endregion // Static Methods
    }

} // LORVIVIO.Services.Common.Clients namespace
