using NHibernate;
using LORVIVIO.Base.Logging;
namespace LORVIVIO.Services.Persistence.Transactions
{
    /// <summary>
    /// Factory object used to construct transaction objects.
    /// </summary>
    public class TransactionManagerFactory : ITransactionManagerFactory
    {
        /// <summary>
        /// A reference to the logging object we will send messages to.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The session factory that will be used for creating transient session objects.
        /// </summary>
        private readonly ISessionFactory _sessionFactory;

        /// <summary>
        /// When true, overrides whatever readOnly value the caller passes.
        /// </summary>
        private readonly bool _forceReadOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionManagerFactory"/> class.
        /// </summary>
        /// <param name="sessionFactory">The session factory object that will be used to construct database connections.</param>
        /// <param name="forceReadOnly">Whether all sessions should be read-only.</param>
        public TransactionManagerFactory(ISessionFactory sessionFactory, bool forceReadOnly)
        {
            this._log = LogFactory.CreateUniversalLog("TransactionManagerFactory");
            this._sessionFactory = sessionFactory;
            this._forceReadOnly = forceReadOnly;
        }

        /// <summary>
        /// Creates a new transaction manager object and initialises it using the
        /// same session factory object.
        /// </summary>
        /// <returns>New transaction manager object.</returns>
        public ITransactionManager CreateTransactionManager(bool readOnly)
        {
            // A new session for every manager; sessions are never shared between calls.
            ISession session = this._sessionFactory.OpenSession();
            // For example, forceReadOnly true with readOnly false gives true. Entities loaded by a
            // read-only session are not dirty-checked, so changes to them are not flushed.
            session.DefaultReadOnly = _forceReadOnly ? true : readOnly;
            return new TransactionManager(this._log, session);
        }
    }
}
