/*
 * Runs caller-supplied work against a single Vertica connection, wrapping each call in a
 * transaction that commits on success and rolls back on any exception. The constructor opens the
 * connection, sets the session time zone and wraps the connection in a session. Each public method
 * then runs BeginTransaction, the command and CommitTransaction, or Rollback on failure. The async
 * variant runs the same sequence on a background task, reports through a shared result object, and
 * disposes the manager when the task ends, so the instance cannot run further commands.
 */
using System;
using Vertica.Data.VerticaClient;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using System.ServiceModel.Web;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Base.Tasks;

namespace LORVIVIO.Statistics.VerticaServices.TransManager
{
    class TransManager : ITransManager, IDisposable
    {
        #region Members

        /// <summary>
        /// Owned by this instance; Close and Dispose release it, after which it is null.
        /// </summary>
        private VerticaConnection Connection;

        /// <summary>
        /// Wraps the same connection, so commands run through it share the open transaction.
        /// </summary>
        private ISession Session;

        /// <summary>
        /// Lets Dispose roll back work that is still pending; Commit and Rollback both clear it.
        /// </summary>
        protected bool IsInTranx { get; set; }

        /// <summary>
        /// Non-null only between BeginTransaction and the matching commit or rollback.
        /// </summary>
        protected VerticaTransaction Transaction { get; set; }

        protected ITask AsyncTask { get; set; }

        /// <summary>
        /// Replaced on each async call, so it refers only to the most recently started task.
        /// </summary>
        public IAsyncCommandResult AsyncTaskResults { get; protected set; }

        #endregion // Members

        #region Constructor(s)

        /// <summary>
        /// If opening or configuring the connection fails, the error is logged and not rethrown.
        /// Connection or Session may then be left unset.
        /// </summary>
        public TransManager(IVerticaServer server)
        {
            try
            {
                VerticaConnectionStringBuilder builder = new VerticaConnectionStringBuilder();
                builder.Host = server.DatabaseLocation;
                builder.Database = server.DatabaseName;
                builder.User = server.DatabaseUsername;
                builder.Password = server.DatabasePassword;
                builder.MaxPoolSize = 100;

                this.Connection = new VerticaConnection(builder.ToString());
                this.Connection.Open();
                // Subscribed after Open and removed again in Close.
                this.Connection.InfoMessage += new VerticaInfoMessageEventHandler(Connection_InfoMessage);

                // Set the timezone to GMT as vertica stores dates in the local timezone
                VerticaCommand cmd = this.Connection.CreateCommand();
                cmd.CommandText = "SET TIMEZONE TO 'GMT';";
                cmd.Connection = this.Connection;
                cmd.ExecuteNonQuery();

                VerticaSession session = new VerticaSession(this.Connection);
                this.Session = session;
            }
            catch (Exception ex)
            {
                // Construction still completes here, and the first command fails when it uses the
                // missing connection or session.
                Log.Log__Exception(ex, "Unable to open a session on the Vertica database.");
            }
        }
        #endregion // Constructor(s)
        #region ITransManager Interface Methods

        public void ExecuteCommand(Action<ISession> command)
        {
            try
            {
                this.BeginTransaction();
                command(this.Session);
                this.CommitTransaction();
            }
            catch (WebFaultException<String> ex)
            {
                Log.Log__Error("Caught web fault exception with status code: {0}", ex.StatusCode);
                // Rollback runs before the rethrow, so the caller never sees an open transaction.
                // A bare throw keeps the original exception and its status code.
                this.Rollback();
                throw;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Unexpected exception occurred while executing a command.");
                this.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Same sequence as the void overload, but the value is returned only after a successful
        /// commit.
        /// </summary>
        public T ExecuteCommand<T>(Func<ISession, T> command)
        {
            try
            {
                this.BeginTransaction();
                T result = command(this.Session);
                this.CommitTransaction();
                return result;
            }
            catch (WebFaultException<String> ex)
            {
                Log.Log__Error("Caught web fault exception with status code: {0}", ex.StatusCode);
                this.Rollback();
                throw;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Unexpected exception occurred while executing a command.");
                this.Rollback();
                throw;
            }
        }

        public IAsyncCommandResult ExecuteAsyncCommand<T>(Func<ISession, IAsyncCommandResult, T> command)
        {
            // Set the return type of the command
            AsyncTaskResults = new AsyncCommandResult(Guid.NewGuid());
            // The lambda captures this local, so the task writes to its own result object even if
            // AsyncTaskResults is replaced later.
            IAsyncCommandResult asyncResults = AsyncTaskResults;

            // Create a task that will execute the command
            this.AsyncTask = new ActionTask("", (ctx, progress) =>
            {
                try
                {
                    // Execute the command
                    this.BeginTransaction();
                    // The command receives the result object, so it can report progress or
                    // messages while it runs.
                    T result = command(this.Session, asyncResults);
                    this.CommitTransaction();
                    asyncResults.Result = result;
                }
                catch (WebFaultException<String> ex)
                {
                    Log.Log__Error("Caught web fault exception with status code: {0}", ex.StatusCode);
                    this.Rollback();
                    // Failures are recorded on the result and not thrown, because nothing waits on
                    // the background task.
                    asyncResults.Exception = ex.ToString();
                }
                catch (Exception ex)
                {
                    Log.Log__Exception(ex, "Unexpected exception occurred while executing a command.");
                    this.Rollback();
                    asyncResults.Exception = ex.ToString();
                }
                finally
                {
                    // Runs on success and failure alike, so Progress reaching 1.0 marks the end of
                    // the task, not success. The connection is released first, so a task that is
                    // never polled to its end holds none.
                    this.Dispose();
                    asyncResults.Message = null;
                    asyncResults.Progress = 1.0;
                }
            });

            // Begin execution
            AsyncTask.ExecuteAsync(new TaskContext());
            
            // Return a result from the call
            return asyncResults;
        }
        #endregion // ITransManager Interface Methods

        #region Private Methods

        /// <summary>
        /// Static, so the same delegate can be removed in Close.
        /// </summary>
        private static void Connection_InfoMessage(object sender, VerticaInfoMessageEventArgs e)
        {
            Log.Log__Message("{0}: {1}", e.SqlState, e.Message);
        }

        private void BeginTransaction()
        {
            this.IsInTranx = true;

            // An existing transaction is reused rather than nested, so a second Begin before a
            // commit joins the open one.
            if (this.Transaction == null)
            {
                this.Transaction = this.Connection.BeginTransaction();
            }
        }

        private void CommitTransaction()
        {
            // The flag is cleared before Commit runs. If Commit throws, Transaction is still set,
            // so the caller's catch calls Rollback, which rolls back and disposes it.
            this.IsInTranx = false;

            if (this.Transaction != null)
            {
                this.Transaction.Commit();
                this.Transaction.Dispose();
                this.Transaction = null;
            }
        }

        private void Rollback()
        {
            this.IsInTranx = false;

            if (this.Transaction != null)
            {
                // Clearing the field afterwards makes a second Rollback call do nothing.
                this.Transaction.Rollback();
                this.Transaction.Dispose();
                this.Transaction = null;
            }
        }
        #endregion // Private Methods

        #region IDisposable Methods

        protected bool IsDisposed { get; set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the first dispose rolls back. In the async path, Rollback has already
                // cleared the flag before the finally block disposes.
                if (this.IsDisposed == false)
                {
                    if (this.IsInTranx)
                    {
                        this.Rollback();
                    }
                }

                // Close runs on every call, but Connection is null after the first, so repeat
                // calls do nothing.
                this.Close();
                this.Transaction = null;
                this.Session = null;
                this.Connection = null;

                this.IsDisposed = true;
            }
        }
        #endregion // IDisposable Methods

        #region Private Methods

        protected void Close()
        {
            if (this.Connection != null)
            {
                // The handler is unsubscribed before Close, so no messages are logged from a
                // closed connection.
                this.Connection.InfoMessage -= Connection_InfoMessage;
                this.Connection.Close();
            }
        }
        #endregion // Private Methods
    }
}
