using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Services.Persistence.Transactions;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Object that initializes the service context with the transaction manager for all
    /// incomming service requests.
    /// </summary>
    public class TransactionalServiceContextInitializer : IInstanceContextInitializer
    {
        /// <summary>
        /// The factory object to use to create the transaction manager objects.
        /// </summary>
        private readonly ITransactionManagerFactory _factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalServiceContextInitializer"/> class.
        /// </summary>
        /// <param name="factory">The transaction manager factory.</param>
        public TransactionalServiceContextInitializer(ITransactionManagerFactory factory)
        {
            // The same factory instance the behaviour received, shared across all instance
            // contexts.
            this._factory = factory;
        }

        /// <summary>
        /// Initialize the instance context object.  This adds the service transaction manager to the
        /// collection of extensions (for use in the service methods).
        /// </summary>
        /// <param name="instanceContext">The service instance context.</param>
        /// <param name="message">The message that triggered the creation of the service thread.</param>
        public void Initialize(InstanceContext instanceContext, Message message)
        {
            // WCF calls this once for each new instance context. Each call builds its own
            // extension, but every extension wraps the same factory.
            TransactionalServiceContextExtension extension = new TransactionalServiceContextExtension(this._factory);
            // The extension must be in place before any operation runs, or the Find in
            // TransactionalService returns null.
            instanceContext.Extensions.Add(extension);
        }
    }
}
