using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Services.Persistence.Transactions;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Service behaviour that contains the service transaction manager in the
    /// instance context extensions for use in service methods.
    /// </summary>
    public class TransactionalServiceBehaviour : IServiceBehavior
    {
        /// <summary>
        /// The factory object for creating ITransactionManager instances to add to
        /// the context for each service call.
        /// </summary>
        private readonly ITransactionManagerFactory _factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalServiceBehaviour"/> class.
        /// </summary>
        /// <param name="factory">The factory object for creating ITransactionManager instances.</param>
        public TransactionalServiceBehaviour(ITransactionManagerFactory factory)
        {
            // One factory, shared by every instance context this behaviour initializes.
            _factory = factory;
        }

        /// <summary>
        /// Provides the ability to inspect the service host and the service description to 
        /// confirm that the service can run successfully.
        /// </summary>
        /// <param name="serviceDescription">The service description.</param>
        /// <param name="serviceHostBase">The service host that is currently being constructed.</param>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        /// <summary>
        /// Provides the ability to pass custom data to binding elements to support the contract implementation.
        /// </summary>
        /// <param name="serviceDescription">The service description of the service.</param>
        /// <param name="serviceHostBase">The host of the service.</param>
        /// <param name="endpoints">The service endpoints.</param>
        /// <param name="bindingParameters">Custom objects to which binding elements have access.</param>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Provides the ability to change run-time property values or insert custom extension 
        /// objects such as error handlers, message or parameter interceptors, security extensions, 
        /// and other custom extension objects.
        /// </summary>
        /// <param name="serviceDescription">The service description.</param>
        /// <param name="serviceHostBase">The host that is currently being built.</param>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Every endpoint on every channel dispatcher gets the initializer. Whichever endpoint
            // creates an instance context, that context then carries the extension that
            // TransactionalService looks up.
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                {
                    // A separate initializer is added per endpoint, but they all wrap the same
                    // _factory.
                    endpoint.DispatchRuntime.InstanceContextInitializers.Add(new TransactionalServiceContextInitializer(_factory));
                }
            }
        }
    }
}
