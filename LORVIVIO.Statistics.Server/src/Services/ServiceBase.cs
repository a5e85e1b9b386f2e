using System;
using System.Collections.Generic;
using System.Net;
using AutoMapper;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Metadata;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Domain;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Context;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Server.TransManager;
using System.ServiceModel.Web;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Represents a base class for all server based services.
    /// </summary>
    public abstract class ServiceBase
    {
        #region Properties

        /// <summary>
        /// Gets the transaction manager factory implementation.
        /// </summary>
        public static ITransManagerFactory TransManagerFactory { get; private set; }

        /// <summary>
        /// Gets the log for this service.
        /// </summary>
        protected ILog Log { get; private set; }

        /// <summary>
        /// Gets the server that this service is associated with.
        /// </summary>
        public IServer Server { get; private set; }
        #endregion

        #region Member Variables

        /// <summary>
        /// Maps task identifiers to the managers that run them; a manager stays here until its task
        /// is seen at full progress.
        /// </summary>
        private IDictionary<Guid, ITransManager> m_asyncOperations;

        /// <summary>
        /// Guards creation of and access to the async operations dictionary.
        /// </summary>
        private readonly object m_asyncOperationsLock = new object();

        /// <summary>
        /// Gets or sets the list of async operations.
        /// </summary>
        private IDictionary<Guid, ITransManager> AsyncOperations
        {
            get
            {
                // Created lazily on first use; the check and the creation are locked.
                lock (this.m_asyncOperationsLock)
                {
                    if (this.m_asyncOperations == null)
                    {
                        this.m_asyncOperations = new Dictionary<Guid, ITransManager>();
                    }

                    return this.m_asyncOperations;
                }
            }
        }
        #endregion

        #region Associations

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="ServiceBase"/> class.
        /// </summary>
        /// <param name="server">
        /// The statistics server instance that this service is using.
        /// </param>
        public ServiceBase(IServer server)
        {
            this.Log = LogFactory.CreateUniversalLog(this.GetType().FullName);
            this.Server = server;

            // Every service constructor calls the bootstrapper, so it runs once per service
            // instance created.
            ServerBootStrapper.Initialise(server, false);
        }
        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Executes the specified command allowing the server to perform updates.
        /// </summary>
        /// <param name="command">
        /// The command body to execute on the server.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the command is read only or not.
        /// </param>
        protected void ExecuteCommand(Action<IRepositoryLocator> command, bool readOnly = false)
        {
            // A server set to read only forces every command to read only, whatever the caller
            // asks for; readOnly only matters on a writable server.
            using (ITransManager manager = GlobalContext.Instance.TransManagerFactory.CreateManager(
                (this.Server.ReadOnly ? true : readOnly)))
            {
                // The manager is disposed as soon as the command returns or throws.
                manager.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Executes the specified command allowing the server to perform updates.
        /// </summary>
        /// <param name="command">
        /// The command body to execute on the server.
        /// </param>
        protected void ExecuteReadOnlyCommand(Action<IRepositoryLocator> command)
        {
            this.ExecuteCommand(command, true);
        }

        /// <summary>
        /// Executes the specified command allowing the server to perform updates.
        /// </summary>
        /// <param name="command">
        /// The command body to execute on the server.
        /// </param>
        protected T ExecuteCommand<T>(Func<IRepositoryLocator, T> command, bool readOnly = false)
        {
            using (ITransManager manager = GlobalContext.Instance.TransManagerFactory.CreateManager(
                (this.Server.ReadOnly ? true : readOnly)))
            {
                // The result is returned from inside the using block, so the manager is disposed
                // only after the command has produced its value.
                return manager.ExecuteCommand<T>(command);
            }
        }

        /// <summary>
        /// Executes the specified command allowing the server to perform updates.
        /// </summary>
        /// <param name="command">
        /// The command body to execute on the server.
        /// </param>
        protected T ExecuteReadOnlyCommand<T>(Func<IRepositoryLocator, T> command)
        {
            return this.ExecuteCommand<T>(command, true);
        }

        /// <summary>
        /// Executes a asynchronous operation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="command"></param>
        /// <returns></returns>
        protected IAsyncCommandResult ExecuteAsyncCommand<T>
            (Func<IRepositoryLocator, IAsyncCommandResult, T> command, bool readOnly = false)
        {
            // Unlike the synchronous versions this manager is not disposed here; it must outlive
            // the call because the task keeps running on it.
            ITransManager manager = GlobalContext.Instance.TransManagerFactory.CreateManager(
                (this.Server.ReadOnly ? true : readOnly));
            IAsyncCommandResult result = manager.ExecuteAsyncCommand<T>(command);
            // The manager is kept by task identifier so QueryAsyncOperation can report on it and
            // dispose it later; a reused identifier would overwrite the earlier manager.
            lock (this.m_asyncOperationsLock)
            {
                this.AsyncOperations[result.TaskIdentifier] = manager;
            }
            return result;
        }

        /// <summary>
        /// Queries the status of the asynchronous operation.
        /// </summary>
        public IAsyncCommandResult QueryAsyncOperation(Guid taskIdentifier)
        {
            lock (this.m_asyncOperationsLock)
            {
                // Unknown identifiers, including tasks already completed and removed, are reported to
                // the client as a bad request.
                if (!this.AsyncOperations.ContainsKey(taskIdentifier))
                {
                    throw new WebFaultException<string>(
                        String.Format("Task with identifier '{0}' doesn't exist.", taskIdentifier), HttpStatusCode.BadRequest);
                }

                ITransManager manager = this.AsyncOperations[taskIdentifier];
                IAsyncCommandResult result = manager.AsyncTaskResults;
                // Only an exact progress of 1.0 releases the task; after that call the identifier is
                // unknown, so the final result can be read only once.
                if (result.Progress == 1.0)
                {
                    this.AsyncOperations.Remove(taskIdentifier);
                    manager.Dispose();
                }

                return result;
            }
        }
        #endregion

        #region Obsolete Methods

        /// <summary>
        /// Gets a <see cref="EnumReference"/> with the specified value.
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <param name="locator"></param>
        /// <param name="value"></param>
        /// <returns>
        /// A persisted <see cref="EnumReference"/> with the specified value or a
        /// non persisted one if it doesn't exist.
        /// </returns>
        [Obsolete]
        protected EnumReference<TEnum> GetEnumReferenceByValue<TEnum>(IRepositoryLocator locator, TEnum value)
            where TEnum : struct
        {
            // The true argument is passed on to the locator's extension method unchanged.
            return locator.GetEnumReferenceByValue<TEnum>(value, true);
        }

        /// <summary>
        /// Gets the <see cref="IDomainEntity"/> with the specified identifier.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="locator"></param>
        /// <param name="identifier"></param>
        /// <param name="throwIfNotExist"></param>
        /// <returns></returns>
        [Obsolete]
        protected T GetAssetByIdentifier<T>(IRepositoryLocator locator, string identifier, bool throwIfNotExist = true)
            where T : class, IDomainEntity
        {
            return locator.GetAssetByIdentifier<T>(identifier, throwIfNotExist);
        }

        /// <summary>
        /// Creates the projection list for all of the properties in the persistent domain type.
        /// </summary>
        /// <param name="locator"></param>
        /// <returns></returns>
        [Obsolete]
        protected ProjectionList CreateProjectionListForAllProperties<T>(IRepositoryLocator locator)
            where T : IDomainEntity
        {
            ProjectionList properties = Projections.ProjectionList();
            // Only properties listed in the NHibernate class metadata are projected; the
            // identifier is not among PropertyNames.
            IClassMetadata metadata = locator.Session.SessionFactory.GetClassMetadata(typeof(T));
            foreach (string propertyName in metadata.PropertyNames)
            {
                // Each projection is aliased with its own property name so results can be bound
                // back to properties of the same name.
                properties.Add(
                    Projections.Property(propertyName), propertyName);
            }

            return properties;
        }
        #endregion
    } // LORVIVIO.Statistics.Server.Services.ServiceBase {Class}
} // LORVIVIO.Statistics.Server.Services {Namespace}
