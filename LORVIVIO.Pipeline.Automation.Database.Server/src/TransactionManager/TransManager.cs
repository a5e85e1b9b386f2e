/*
 * Runs caller-supplied repository work inside an NHibernate transaction on one session, committing
 * on success and rolling back on any exception. The synchronous overloads log, roll back and
 * rethrow. The asynchronous one runs the same begin-run-commit sequence inside an ActionTask and
 * reports the outcome through an IAsyncCommandResult instead of throwing. All three share the
 * session, the RepositoryLocator built over it, and the IsInTranx flag that Dispose checks before
 * closing the session.
 */
namespace LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager
{
    using System;
    using System.ServiceModel.Web;
    using NHibernate;
    using LORVIVIO.Base.Logging.Universal;
    using LORVIVIO.Pipeline.Automation.Database.Common.Async;
    using LORVIVIO.Pipeline.Automation.Database.Server.Repository;
    using LORVIVIO.Base.Tasks;

    public class TransManager : ITransactionManager, IDisposable
    {
        #region Field

        private readonly ISession Session;

        private IUniversalLog Log;

        #endregion

        #region Property

        /// <summary>
        /// True between BeginTransaction and the matching commit or rollback; Dispose uses it to
        /// decide whether a transaction must be rolled back first.
        /// </summary>
        protected bool IsInTranx { get; set; }

        protected IRepositoryLocator Locator { get; set; }

        protected ITask AsyncTask { get; set; }

        public IAsyncCommandResult AsyncTaskResults { get; protected set; }

        #endregion

        #region Constructor(s)

        public TransManager(IUniversalLog log, ISession session)
        {
            this.Session = session;
            // The locator is bound to this same session, so every repository handed to commands
            // takes part in the transaction managed here.
            this.Locator = new RepositoryLocator(session);
            this.Log = log;
        }

        #endregion

        #region ITransaction Implementation

        /// <summary>
        /// Begins or joins a transaction, runs the command and commits; any exception is logged,
        /// rolled back and rethrown with its original stack by the bare throw.
        /// </summary>
        public void ExecuteCommand(Action<IRepositoryLocator> command)
        {
            try
            {
                BeginTransaction();

                command(this.Locator);

                CommitTransaction();
            }
            catch (WebFaultException<string> ex)
            {
                // Web faults are logged by status code only rather than as a full tool exception;
                // the rollback and rethrow are the same as below.
                this.Log.Error("Caught web fault exception with status code: {0}", ex.StatusCode);
                Rollback();
                throw;
            }
            catch (Exception ex)
            {
                this.Log.ToolException(ex, "Unexpected exception occurred while executing a command.");
                Rollback();
                throw;
            }
        }

        /// <summary>
        /// The result is returned only after the commit succeeds, so a failing commit rolls back
        /// and throws instead of returning a value.
        /// </summary>
        public T ExecuteCommand<T>(Func<IRepositoryLocator, T> command)
        {
            try
            {
                BeginTransaction();

                T result = command(this.Locator);

                CommitTransaction();

                return result;
            }
            catch (WebFaultException<string> ex)
            {
                this.Log.Error("Caught web fault exception with status code: {0}", ex.StatusCode);
                Rollback();
                throw;
            }
            catch (Exception ex)
            {
                this.Log.ToolException(ex, "Unexpected exception occurred while executing a command.");
                Rollback();
                throw;
            }
        }

        public IAsyncCommandResult ExecuteAsyncCommand<T>(Func<IRepositoryLocator, IAsyncCommandResult, T> command)
        {
            this.AsyncTaskResults = new AsyncCommandResult(Guid.NewGuid());
            // Captured in a local so the task writes to this call's result object even if a later
            // call replaces AsyncTaskResults.
            IAsyncCommandResult asyncResults = this.AsyncTaskResults;

            this.AsyncTask = new ActionTask("", (context, progress) =>
            {
                // Failures are not rethrown inside the task; they are stored as text in Exception
                // for whoever holds the returned object.
                try
                {
                    try
                    {
                        BeginTransaction();

                        T result = command(this.Locator, asyncResults);

                        CommitTransaction();

                        // Result is set only after a successful commit, so a failed command leaves
                        // it unset and fills Exception instead.
                        asyncResults.Result = result;
                    }
                    catch (WebFaultException<string> ex)
                    {
                        this.Log.Error("Caught web fault exception with status code: {0}", ex.StatusCode);
                        Rollback();
                        asyncResults.Exception = ex.ToString();
                    }
                    catch (Exception ex)
                    {
                        this.Log.ToolException(ex, "Unexpected exception occurred while executing a command.");
                        Rollback();
                        asyncResults.Exception = ex.ToString();
                    }
                }
                finally
                {
                    // Progress becomes 1 on success and on failure alike, so readers can treat it
                    // as completion and then check Result or Exception.
                    asyncResults.Message = null;
                    asyncResults.Progress = 1;
                }
            });

            this.AsyncTask.ExecuteAsync(new TaskContext());

            // Returned right after the task is started; its fields are filled in by the task body.
            return asyncResults;
        }

        private void BeginTransaction()
        {
            this.IsInTranx = true;

            // An already active transaction is reused rather than nested; CommitTransaction and
            // Rollback act on whichever transaction is active.
            if (!this.Session.Transaction.IsActive)
            {
                this.Session.BeginTransaction();
            }
        }

        private void CommitTransaction()
        {
            this.IsInTranx = false;

            if (this.Session.Transaction.IsActive)
            {
                this.Session.Transaction.Commit();
            }
        }

        private void Rollback()
        {
            this.IsInTranx = false;

            if (this.Session.Transaction.IsActive)
            {
                this.Session.Transaction.Rollback();
            }
        }
        #endregion
        #region IDisposable Implementation

        protected bool IsDisposed { get; set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // A call with false does nothing, because the session is a managed object.
            if (!disposing)
            {
                return;
            }

            // IsInTranx is still true only between begin and commit or rollback, for example while
            // an async command is running; that transaction is rolled back before the session
            // closes.
            if (!this.IsDisposed && this.IsInTranx)
            {
                Rollback();
            }

            Close();
            // Session is readonly and stays referenced; only the locator is dropped.
            this.Locator = null;
            this.IsDisposed = true;
        }

        /// <summary>
        /// Close the underlying session.
        /// </summary>
        protected void Close()
        {
            if (this.Session != null && this.Session.IsOpen)
            {
                this.Session.Close();
            }
        }
        #endregion
    }
}
