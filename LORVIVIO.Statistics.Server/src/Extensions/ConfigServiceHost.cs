extern alias ServiceModelWeb;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Statistics.Server.Services;

namespace LORVIVIO.Statistics.Server.Extensions
{
    /// <summary>
    /// Adds an instance provider to the contracts to ensure we configure services
    /// using the correct config object.
    /// </summary>
    public class ConfigServiceHost : ServiceHost
    {
        #region Constructor(s)
        /// <summary>
        /// Creates instance of the ConfigServiceHost class, providing each service instance
        /// with the given server config.
        /// </summary>
        public ConfigServiceHost(LORVIVIO.Statistics.Common.Config.IServer server, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            // One behavior per implemented contract, so every endpoint of the service gets the
            // config-aware instance provider.
            foreach (System.ServiceModel.Description.ContractDescription cd in this.ImplementedContracts.Values)
            {
                cd.Behaviors.Add(new ConfigInstanceProvider(server, serviceType));
            }
        }

        /// <summary>
        /// Creates instance of the ConfigServiceHost class using a given instance.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// System.ArgumentException Thrown if the instance passed in doesn't inherit from ServiceBase.
        /// </exception>
        public ConfigServiceHost(object singletonInstance, params Uri[] baseAddresses)
            : base(singletonInstance, baseAddresses)
        {
            // The check runs after the base constructor, so the host is already built when the
            // exception is thrown.
            if (!(singletonInstance is ServiceBase))
            {
                throw new ArgumentException("Singleton instance passed in does not inherit from ServiceBase.");
            }
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Replaces the default ports in the endpoint addresses with the ones configured
        /// for the singleton instance's server.
        /// </summary>
        protected override void ApplyConfiguration()
        {
            // The base call must run first, because it loads the endpoints from configuration that
            // are rewritten below.
            base.ApplyConfiguration();
            if (SingletonInstance != null)
            {
                // This cast relies on the constructor check, which guarantees the singleton is a
                // ServiceBase.
                ServiceBase service = SingletonInstance as ServiceBase;
                foreach (ServiceEndpoint endpoint in Description.Endpoints)
                {
                    string uri = endpoint.Address.Uri.ToString();
                    // Endpoints with other binding types keep their address unchanged apart from
                    // being rebuilt.
                    if (endpoint.Binding is ServiceModelWeb::System.ServiceModel.WebHttpBinding)
                    {
                        // The text "8080" is replaced anywhere in the URI, not only in the port
                        // position.
                        uri = uri.Replace("8080", service.Server.HttpPort.ToString());
                    }
                    else if (endpoint.Binding is System.ServiceModel.NetTcpBinding)
                    {
                        uri = uri.Replace("9000", service.Server.TcpPort.ToString());
                    }
                    endpoint.Address = new EndpointAddress(uri);
                    // The endpoint listens there too (an endpoint loaded from configuration may carry its own listen URI).
                    endpoint.ListenUri = endpoint.Address.Uri;
                }
            }
        }
        #endregion // Overridden Methods
    } // ConfigServiceHost
}
