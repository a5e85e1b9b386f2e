/*
 * Base for the Vertica services: it keeps the server configuration and runs each command through a
 * transaction manager from the shared factory. Synchronous commands create a manager per call and
 * dispose it as soon as the command returns. Asynchronous ones start the command in the background
 * and keep the manager keyed by its task id. QueryAsyncOperation removes and disposes it once the
 * task reports completion.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel.Web;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Report;
using LORVIVIO.Statistics.VerticaServices.TransManager;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Service
{
    public abstract class ServiceBase
    {
        #region Properties
        protected ILog Log
        {
            get;
            private set;
        }

        /// <summary>
        /// Server configuration object.
        /// </summary>
        public IVerticaServer Server
        {
            get;
            private set;
        }

        /// <summary>
        /// List of active async task identifiers and their
        /// responsible transaction managers.
        /// </summary>
        private IDictionary<Guid, ITransManager> AsyncOperations
        {
            get
            {
                if (m_asyncOperations == null)
                {
                    // Created on first use; holds only managers of async tasks not yet polled to
                    // completion.
                    m_asyncOperations = new Dictionary<Guid, ITransManager>();
                }
                return (m_asyncOperations);
            }
        }
        private IDictionary<Guid, ITransManager> m_asyncOperations;
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor. [preferred]
        /// </summary>
        public ServiceBase(IVerticaServer server)
        {
            // Named by the runtime type, so log lines carry the derived service's name.
            this.Log = LogFactory.CreateUniversalLog(this.GetType().FullName);
            this.Server = server;
            // Conversion.ServerConfig is static, so each service constructed overwrites it and the
            // last one's server is kept.
            Util.Conversion.ServerConfig = server;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Execute a command.
        /// </summary>
        internal void 
            ExecuteCommand(Action<ISession> command, bool readOnly = false)
        {
            // readOnly is passed through, but the factory returns the same kind of manager either
            // way; the manager commits or rolls back before the using block closes the connection.
            using (ITransManager trans = TransManagerFactory.Instance.CreateManager(
                this.Server, readOnly))
            {
                trans.ExecuteCommand(command);
            }
        }

        internal void 
            ExecuteReadOnlyCommand(Action<ISession> command)
        {
            this.ExecuteCommand(command, true);
        }

        internal T 
            ExecuteCommand<T>(Func<ISession, T> command, bool readOnly = false)
        {
            using (ITransManager trans = TransManagerFactory.Instance.CreateManager(
                this.Server, readOnly))
            {
                return (trans.ExecuteCommand<T>(command));
            }
        }

        internal T 
            ExecuteReadOnlyCommand<T>(Func<ISession, T> command)
        {
            return (this.ExecuteCommand<T>(command, true));
        }

        internal IAsyncCommandResult 
            ExecuteAsyncCommand<T>(Func<ISession, IAsyncCommandResult, T> command, 
                bool readOnly = false)
        {
            // Not wrapped in using: the command keeps running after this method returns, so the
            // manager must outlive the call.
            ITransManager trans = 
                TransManagerFactory.Instance.CreateManager(this.Server, readOnly);
            IAsyncCommandResult result = trans.ExecuteAsyncCommand<T>(command);
            // The task may already have finished by the time it is registered here; the next poll
            // then removes it at once.
            this.AsyncOperations[result.TaskIdentifier] = trans;
            return (result);
        }

        public IAsyncCommandResult 
            QueryAsyncOperation(Guid taskIdentifier)
        {
            // Unknown ids, including ones removed after an earlier poll saw completion, give HTTP
            // 400.
            if (this.AsyncOperations.ContainsKey(taskIdentifier) == false)
            {
                throw (new WebFaultException<string>(
                    String.Format("Task with identifier '{0}' doesn't exist.", 
                        taskIdentifier),
                    HttpStatusCode.BadRequest));
            }

            ITransManager trans = this.AsyncOperations[taskIdentifier];
            IAsyncCommandResult result = trans.AsyncTaskResults;
            // The task sets Progress to exactly 1.0 in its finally block whether it succeeded or
            // failed, so callers must check Exception on the result as well.
            if (result.Progress == 1.0f)
            {
                this.AsyncOperations.Remove(taskIdentifier);
                // The task already disposed the manager when it ended; this second Dispose only
                // clears fields, since its connection is already null.
                trans.Dispose();
            }
            return (result);
        }
        #endregion // Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Service
