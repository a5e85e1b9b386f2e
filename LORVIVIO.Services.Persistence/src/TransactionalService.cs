using System;
using System.ServiceModel;
using System.Transactions;
using NHibernate;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Persistence.Transactions;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Base class used to create WCF services that bundle all functionality within
    /// single transactions.
    /// </summary>
    public abstract class TransactionalService : ConfigService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalService"/> 
        /// class using the specified server configuration.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        protected TransactionalService(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Executes the specified action inside a transaction context.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        /// <param name="readOnly">Whether the session should be read-only.</param>
        /// <param name="throwException">
        /// Whether a failure is passed on to the caller; when false it is only logged (by the
        /// transaction manager) and the transaction rolled back.
        /// </param>
        protected void ExecuteAsTransaction(Action<ISession> action, bool readOnly = false, bool throwException = true)
        {
            try
            {
                // Each call gets a new manager, and with it a new session. Leaving the using block
                // disposes it, which rolls back anything uncommitted and closes the session, even
                // when the action throws.
                using (SuppressAmbientTransaction())
                using (ITransactionManager manager = this.GetTransactionManagerFactory().CreateTransactionManager(readOnly))
                {
                    manager.ExecuteAction(action);
                }
            }
            catch (Exception) when (!throwException)
            {
            }
        }

        /// <summary>
        /// Executes the specified action inside a transaction context as a read-only
        /// session.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        protected void ExecuteAsReadOnlyTransaction(Action<ISession> action)
        {
            this.ExecuteAsTransaction(action, true);
        }

        /// <summary>
        /// Executes the specified action inside a transaction context and returns the result
        /// of the executed lambda.
        /// </summary>
        /// <typeparam name="T">The type of value returned from the executed action.</typeparam>
        /// <param name="action">The action to execute.</param>
        /// <returns>The result of the executed lambda.</returns>
        protected T ExecuteAsTransaction<T>(Func<ISession, T> action, bool readOnly = false)
        {
            using (SuppressAmbientTransaction())
            using (ITransactionManager manager = this.GetTransactionManagerFactory().CreateTransactionManager(readOnly))
            {
                // The result is returned only after the commit inside ExecuteAction succeeds. A
                // failed commit reaches the caller as an exception.
                return manager.ExecuteAction<T>(action);
            }
        }

        /// <summary>
        /// Executes the specified action inside a transaction context as a read-only session
        /// and returns the result of the executed lambda.
        /// </summary>
        /// <typeparam name="T">The type of value returned from the executed action.</typeparam>
        /// <param name="action">The action to execute.</param>
        /// <returns>The result of the executed lambda.</returns>
        protected T ExecuteAsReadOnlyTransaction<T>(Func<ISession, T> action)
        {
            return ExecuteAsTransaction<T>(action, true);
        }

        /// <summary>
        /// The session's own transaction is the only one a call runs in: any ambient system
        /// transaction on the dispatching thread (under Mono, a net.tcp listener leaves its own on
        /// the threads that opened it) is suppressed, so the connection does not enlist in it.
        /// </summary>
        private static TransactionScope SuppressAmbientTransaction()
        {
            return new TransactionScope(TransactionScopeOption.Suppress);
        }

        private ITransactionManagerFactory GetTransactionManagerFactory()
        {
            // Looked up on every call from the extension that
            // TransactionalServiceContextInitializer adds to the instance context. This only works
            // inside a WCF operation; outside one, OperationContext.Current is null and this line
            // throws.
            TransactionalServiceContextExtension extension = OperationContext.Current.InstanceContext.Extensions.Find<TransactionalServiceContextExtension>();
            if (extension == null)
            {
                // Reached when the service runs under a host that did not apply
                // TransactionalServiceBehaviour.
                throw new ArgumentNullException("TransactionalServiceContextExtension not found in the operation context extensions.");
            }

            return extension.TransactionManagerFactory;
        }
    }
}
