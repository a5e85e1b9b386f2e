/*
 * Creates service instances that are handed the server config object, and is also the contract
 * behavior that installs itself as the dispatcher's instance provider. Once ApplyDispatchBehavior
 * has set this object as the provider, every GetInstance call builds a new service by reflection
 * and passes it the same IServer. Validate also rewrites endpoint addresses when UsingIIS is
 * false, putting the configured HTTP or TCP port in place of the default port text.
 * ReleaseInstance does nothing, so nothing is disposed when WCF lets an instance go.
 */
extern alias ServiceModelWeb;
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel;
using LORVIVIO.Statistics.Server.Services;

namespace LORVIVIO.Statistics.Server.Extensions
{
    /// <summary>
    /// Provides us a way of creating instances of the service that are configured
    /// with the server config object.
    /// </summary>
    public class ConfigInstanceProvider : IInstanceProvider, IContractBehavior
    {
        #region Members
        /// <summary>
        /// The service type built by GetInstance, and the config object passed to each instance it
        /// builds.
        /// </summary>
        private readonly Type c_serviceType;
        private readonly LORVIVIO.Statistics.Common.Config.IServer c_server;
        #endregion // Members

        #region Constructor(s)
        /// <summary>
        /// Constructor for the class.
        /// </summary>
        public ConfigInstanceProvider(LORVIVIO.Statistics.Common.Config.IServer server, Type serviceType)
        {
            // Only server is checked here. A null serviceType is stored as it is and fails later,
            // when Activator.CreateInstance is called with it.
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            c_server = server;
            c_serviceType = serviceType;
        }
        #endregion // Constructor(s)

        #region IInstanceProvider Interface Methods
        /// <summary>
        /// Returns a service object given the specified InstanceContext
        /// and message.
        /// </summary>
        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            // The message is ignored, so both overloads create instances the same way.
            return this.GetInstance(instanceContext);
        }

        /// <summary>
        /// Returns a service object given the specified InstanceContext.
        /// </summary>
        public object GetInstance(InstanceContext instanceContext)
        {
            // A new instance is made on every call. c_serviceType needs a public constructor that
            // takes the one IServer argument, or Activator throws MissingMethodException.
            return Activator.CreateInstance(c_serviceType, new[] { c_server });
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }
        #endregion // IInstanceProvider Interface Methods

        #region IContractBehavior Interface Methods
        /// <summary>
        /// Configure binding parameters.
        /// </summary>
        public void AddBindingParameters(
            ContractDescription contractDescription, 
            ServiceEndpoint endpoint, 
            BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Configures any client proxy.
        /// </summary>
        public void ApplyClientBehavior(
            ContractDescription contractDescription, 
            ServiceEndpoint endpoint,
            ClientRuntime clientRuntime)
        {
        }

        /// <summary>
        /// Configures any endpoint dispatcher.
        /// </summary>
        public void ApplyDispatchBehavior(
            ContractDescription contractDescription, 
            ServiceEndpoint endpoint,
            DispatchRuntime dispatchRuntime)
        {
            // From here on, the dispatcher for this contract gets its service objects from
            // GetInstance rather than creating them the default way.
            dispatchRuntime.InstanceProvider = this;
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
            // With UsingIIS true, the endpoint address is left as configured.
            if (!c_server.UsingIIS)
            {
                string uri = endpoint.Address.Uri.ToString();
                if (endpoint.Binding is ServiceModelWeb::System.ServiceModel.WebHttpBinding)
                {
                    uri = uri.Replace("8080", c_server.HttpPort.ToString());
                }
                else if (endpoint.Binding is System.ServiceModel.NetTcpBinding)
                {
                    uri = uri.Replace("9000", c_server.TcpPort.ToString());
                }
                // The address is reassigned for every non-IIS endpoint. For a binding that is
                // neither web nor TCP, the URI string is unchanged.
                endpoint.Address = new EndpointAddress(uri);
            }
        }
        #endregion // IContractBehavior Methods
    } // ConfigInstanceProvider
}
