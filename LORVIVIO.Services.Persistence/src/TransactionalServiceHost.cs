using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Persistence.Transactions;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Service host object that represents a WCF service that bundles up all
    /// available functionality within a single transaction (so it can be
    /// rolled back on exception).
    /// </summary>
    public class TransactionalServiceHost : ConfigServiceHost
    {
        /// <summary>
        /// The factory object for creating ITransactionManager instances.
        /// </summary>
        private readonly ITransactionManagerFactory _factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalServiceHost"/> class.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        /// <param name="factory">The factory object for creating ITransactionManager instances.</param>
        /// <param name="singletonInstance">The singleton service instance.</param>
        public TransactionalServiceHost(IServer server, ITransactionManagerFactory factory, Object singletonInstance)
            : base(server, singletonInstance)
        {
            // Kept until OnOpening, when it is handed to the behaviour.
            this._factory = factory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalServiceHost"/> class.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        /// <param name="factory">The factory object for creating ITransactionManager instances.</param>
        /// <param name="serviceType">The service type.</param>
        public TransactionalServiceHost(IServer server, ITransactionManagerFactory factory, Type serviceType)
            : base(server, serviceType)
        {
            // Kept until OnOpening, when it is handed to the behaviour.
            this._factory = factory;
        }

        /// <summary>
        /// Creates the instance provider; transactional services are built from the server alone.
        /// </summary>
        /// <param name="serviceDescription">The service description.</param>
        /// <returns>The instance provider for the service.</returns>
        protected override IInstanceProvider CreateInstanceProvider(ServiceDescription serviceDescription)
        {
            return new TransactionalServiceInstanceProvider(this.Description.ServiceType, this.ServerConfig, this.Log);
        }

        /// <summary>
        /// Adds the transactional service behaviour when the host is opening.
        /// </summary>
        protected override void OnOpening()
        {
            // Behaviours must be added during opening. WCF calls ApplyDispatchBehavior while
            // building the dispatchers in Open, so a behaviour added after Open would have no
            // effect.
            base.OnOpening();
            // Without this behaviour no instance context gets the extension, and every
            // transactional call throws.
            this.Description.Behaviors.Add(new TransactionalServiceBehaviour(this._factory));
        }
    }
}
