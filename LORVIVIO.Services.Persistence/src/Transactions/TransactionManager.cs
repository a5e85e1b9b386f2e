using System;
using NHibernate;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Services.Persistence.Transactions
{
    /// <summary>
    /// Transaction manager that is responsible for beginning a transaction and
    /// executing an action within that transaction.  Because this object
    /// maintains a reference to the session object it implements the idispose
    /// object (as the transaction must be closed, which is only possible when
    /// we release the session).
    /// </summary>
    public class TransactionManager : ITransactionManager
    {
        #region Member Data
        /// <summary>
        /// Flag set when we are inside of a transaction scope.
        /// </summary>
        private Boolean _inTransaction;

        /// <summary>
        /// A reference to the logging object we will send messages to.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The session the transaction is built up of.
        /// </summary>
        private readonly ISession _session;

        /// <summary>
        /// Flag set to true when the dispose method has been called.
        /// </summary>
        protected Boolean _disposed;
        #endregion // Member Data

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionManager"/> class.
        /// </summary>
        /// <param name="log">The log to send messages to.</param>
        /// <param name="session">A reference to the session the object will work with.</param>
        public TransactionManager(ILog log, ISession session)
        {
            this._log = log;
            // The session belongs to this manager and is closed in Dispose.
            this._session = session;
        }

        /// <summary>
        /// Executes the specified action inside the transactional context.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public void ExecuteAction(Action<ISession> action)
        {
            try
            {
                this.BeginTransaction();
                action.Invoke(this._session);
                // Committed only when the action returns normally.
                this.CommitTransaction();
            }
            catch (Exception ex)
            {
                // A failing action or a failing commit both land here. The error is logged, rolled
                // back, then rethrown with throw so the original stack trace is kept. If Rollback
                // itself throws, that exception propagates instead.
                this._log.ToolException(ex, "Unexpected exception occurred while executing an action.");
                this.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Executes the specified action inside the transactional context and returns
        /// a result to the caller.
        /// </summary>
        /// <typeparam name="T">The result type.</typeparam>
        /// <param name="action">The action to execute.</param>
        /// <returns>Action result.</returns>
        public T ExecuteAction<T>(Func<ISession, T> action)
        {
            try
            {
                this.BeginTransaction();
                T result = action.Invoke(this._session);
                this.CommitTransaction();
                return result;
            }
            catch (Exception ex)
            {
                this._log.ToolException(ex, "Unexpected exception occurred while executing an action.");
                this.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Begins a transaction if one doesn't already exist.
        /// </summary>
        private void BeginTransaction()
        {
            // The flag is set before the transaction starts, so Dispose still rolls back if
            // anything later fails. An already active transaction is reused rather than nested,
            // and the commit below then commits it.
            this._inTransaction = true;
            if (!this._session.Transaction.IsActive)
            {
                this._session.BeginTransaction();
            }
        }

        /// <summary>
        /// Commits the current transaction.
        /// </summary>
        private void CommitTransaction()
        {
            // The action may already have committed or rolled back the transaction, so commit only
            // if it is still active.
            if (this._session.Transaction.IsActive)
            {
                this._session.Transaction.Commit();
            }
            // Cleared only after a successful commit. If Commit throws, the flag stays set and the
            // catch block rolls back.
            this._inTransaction = false;
        }

        /// <summary>
        /// Roll back the current transaction.
        /// </summary>
        private void Rollback()
        {
            if (this._session.Transaction.IsActive)
            {
                this._session.Transaction.Rollback();
            }
            this._inTransaction = false;
        }

        /// <summary>
        /// Dispose of the instance object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the instance object.
        /// </summary>
        /// <param name="disposing">Flag indicating the object is being kilt.</param>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Runs at most once; later calls only set the flag again.
            if (!this._disposed)
            {
                // Rollback any existing transaction, release the session object.
                if (this._inTransaction)
                {
                    // Covers a manager disposed while an action was still inside its transaction.
                    this.Rollback();
                }

                if (this._session != null && this._session.IsOpen)
                {
                    this._session.Close();
                }
            }

            this._disposed = true;
        }
    }
}
