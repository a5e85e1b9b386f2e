using System;
using NHibernate;
using System.ServiceModel.Web;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Base.Tasks;

namespace LORVIVIO.Statistics.Server.TransManager
{
    public class TransManager : ITransManager, IDisposable
    {
        #region Properties
        protected bool IsInTranx { get; set; }

        /// <summary>
        /// Returns the IRepositoryLocator associated with this ITransManager.
        /// </summary>
        protected IRepositoryLocator Locator { get; set; }

        private readonly ISession Session;

        /// <summary>
        /// Asynchronous task used to run commands in the background.
        /// </summary>
        protected ITask AsyncTask { get; set; }

        /// <summary>
        /// A list of results for async task, including progress, messages and exceptions.
        /// </summary>
        public IAsyncCommandResult AsyncTaskResults { get; protected set; }
        #endregion

        #region Constructor(s)
        public TransManager(ISession session)
        {
            this.Session = session;
            this.Locator = new RepositoryLocator(this.Session);
        }
        #endregion

        #region Methods
        #region ITransManager Implementation
        /// <summary>
        /// Runs the command in one transaction. It commits if the command returns, and rolls back
        /// and rethrows if it throws.
        /// </summary>
        public void ExecuteCommand(Action<IRepositoryLocator> command)
        {
            try
            {
                BeginTransaction();
                command(Locator);
                CommitTransaction();
            }
            catch (WebFaultException<String> WebFaultEx)
            {
                // Only the status code is logged, and the same exception is rethrown with its
                // stack trace intact.
                Base.Logging.Log.Log__Error("Caught web fault exception with status code: {0}", WebFaultEx.StatusCode);
                Rollback();
                throw;
            }
            // catches anything that isnt a web fault
            catch (Exception ex)
            {
                Base.Logging.Log.Log__Exception(ex, "Unexpected exception occurred while executing a command.");
                Rollback();
                throw;
            }
        }

        public T ExecuteCommand<T>(Func<IRepositoryLocator, T> command)
        {
            try
            {
                BeginTransaction();
                T result = command(Locator);
                CommitTransaction();
                return result;
            }
            catch (WebFaultException<String> WebFaultEx)
            {
                Base.Logging.Log.Log__Error("Caught web fault exception with status code: {0}", WebFaultEx.StatusCode);
                Rollback();
                throw;
            }
            // catches anything that isnt a web fault
            catch (Exception ex)
            {
                Base.Logging.Log.Log__Exception(ex, "Unexpected exception occurred while executing a command.");
                Rollback();
                throw;
            }
        }

        public IAsyncCommandResult ExecuteAsyncCommand<T>(Func<IRepositoryLocator, IAsyncCommandResult, T> command)
        {
            // Create a new result object 
            AsyncTaskResults = new AsyncCommandResult(Guid.NewGuid());
            IAsyncCommandResult asyncResults = AsyncTaskResults;
            
            // Create action task
            AsyncTask = new ActionTask(
                String.Empty, 
                (ctx, progress) =>
                {
                    try
                    {
                        try
                        {
                            BeginTransaction();
                            // The command gets the same result object, so it can report progress
                            // and messages while it runs.
                            T result = command(this.Locator, asyncResults);
                            CommitTransaction();
                            // Result is set only after the commit succeeds, so a failed commit
                            // leaves it unset and records Exception instead.
                            asyncResults.Result = result;
                        }
                        catch (WebFaultException<String> WebFaultEx)
                        {
                            Base.Logging.Log.Log__Error("Caught web fault exception with status code: {0}", WebFaultEx.StatusCode);
                            Rollback();
                            // Errors are not rethrown on the background task. Callers see them
                            // only as the string stored in Exception.
                            asyncResults.Exception = WebFaultEx.ToString();
                        }
                        // catches anything that isnt a web fault
                        catch (Exception ex)
                        {
                            Base.Logging.Log.Log__Exception(ex, "Unexpected exception occurred while executing a command.");
                            Rollback();
                            asyncResults.Exception = ex.ToString();
                        }
                    }
                    finally
                    {
                        // Runs on success and failure alike, so Progress equal to 1 marks
                        // completion, not success. Check Exception to tell them apart.
                        asyncResults.Message = null;
                        asyncResults.Progress = 1;
                    }
                });
            
            // Context for which task lives inside, not real relevance here but used when tasks are executed through non-async calls.
            ITaskContext context = new TaskContext();
            AsyncTask.ExecuteAsync(context);

            // This returns before the background work finishes, and callers poll this object. A
            // later call replaces AsyncTaskResults but not the object already handed out.
            return asyncResults;
        }
        #endregion
        #endregion // Methods

        #region Helper Methods
        private void BeginTransaction()
        {
            // Set flag indicating that we are in tranx
            IsInTranx = true;

            // Joins a transaction already active on the session instead of starting a second one.
            if (!Session.Transaction.IsActive)
            {
                Session.BeginTransaction();
            }
        }

        private void CommitTransaction()
        {
            // Set flag indicating that we are no longer in tranx
            IsInTranx = false;

            // The flag is cleared before committing, so if Commit throws, Dispose will not roll
            // back. The catch blocks in the callers do that rollback.
            if (Session.Transaction.IsActive)
            {
                Session.Transaction.Commit();
            }
        }

        private void Rollback()
        {
            // Set flag indicating that we are no longer in tranx
            IsInTranx = false;

            if (Session.Transaction.IsActive)
            {
                Session.Transaction.Rollback();
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose Flag.
        /// </summary>
        protected bool IsDisposed
        {
            get;
            set;
        }

        /// <summary>
        /// Implementation of the Disposable pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose function that is passed the users explicit dispose flags.
        /// </summary>
        /// <param name="disposing">
        /// User specified dispose status.
        /// </param>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // IsDisposed keeps a second Dispose from rolling back again. Rollback runs before
                // Close so uncommitted work is discarded explicitly.
                if (!this.IsDisposed && this.IsInTranx)
                {
                    this.Rollback();
                }

                this.Close();
                this.Locator = null;
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        protected void Close()
        {
            // Lets Close run more than once without closing an already closed session.
            if (this.Session != null && this.Session.IsOpen)
            {
                this.Session.Close();
            }
        }
        #endregion // IDisposable Members
    }
} // LORVIVIO.Statistics.Server.TransManager
