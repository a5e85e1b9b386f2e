using System;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Pipeline.Automation.Database.Server.Context;
using LORVIVIO.Pipeline.Automation.Database.Server.Repository;
using LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager;

namespace LORVIVIO.Services.Common
{
    /// <summary>
    /// Base class of the services that keep their data through the repositories: each command
    /// runs in its own transaction manager.
    /// </summary>
    public abstract class ServiceBase
    {
        #region Properties
        /// <summary>
        /// The service host's server.
        /// </summary>
        protected IServiceHostConfig Config { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        protected ServiceBase(IServiceHostConfig config)
        {
            this.Config = config;
            GlobalContext.Initialise(config);
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Runs a command in a transaction.
        /// </summary>
        protected void ExecuteCommand(Action<IRepositoryLocator> command)
        {
            using (ITransactionManager manager = GlobalContext.Instance.TransManagerFactory.CreateManager(false))
            {
                manager.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Runs a command in a transaction and returns its result.
        /// </summary>
        protected T ExecuteCommand<T>(Func<IRepositoryLocator, T> command)
        {
            using (ITransactionManager manager = GlobalContext.Instance.TransManagerFactory.CreateManager(false))
            {
                return manager.ExecuteCommand<T>(command);
            }
        }
        #endregion // Protected Methods
    } // ServiceBase
} // LORVIVIO.Services.Common
