using System.ServiceModel;
using LORVIVIO.Services.Persistence.Transactions;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Context extension class that contains the transaction manager object with
    /// for the service host.
    /// </summary>
    public class TransactionalServiceContextExtension : IExtension<InstanceContext>
    {
        /// <summary>
        /// The factory containing the instance of the session factory to be used.
        /// </summary>
        private readonly ITransactionManagerFactory _factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalServiceContextExtension"/> class.
        /// </summary>
        /// <param name="factory">The factory to store with this object.</param>
        public TransactionalServiceContextExtension(ITransactionManagerFactory factory)
        {
            // Holds only the factory, not a session. A transaction manager, and its session, is
            // created per call from it.
            _factory = factory;
        }

        /// <summary>
        /// Gets the transaction manager object to use for all database queries.
        /// </summary>
        public ITransactionManagerFactory TransactionManagerFactory
        {
            // Read by TransactionalService.GetTransactionManagerFactory on every transactional
            // call.
            get { return this._factory; }
        }

        /// <summary>
        /// Attach the service transaction manager to the operation context
        /// instance which is currently attached to the service thread.
        /// </summary>
        /// <param name="owner">The instance context to attach the extension to.</param>
        public void Attach(InstanceContext owner)
        {
        }

        /// <summary>
        /// Cleanup the service transaction manager.  Object is being destroyed.
        /// </summary>
        /// <param name="owner">The instance context to remove the object from.</param>
        public void Detach(InstanceContext owner)
        {
        }
    }
}
