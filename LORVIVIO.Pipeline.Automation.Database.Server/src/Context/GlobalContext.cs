using System;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Pipeline.Automation.Database.Domain.Config;
using LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager;

namespace LORVIVIO.Pipeline.Automation.Database.Server.Context
{
    /// <summary>
    /// The domain configuration and transaction manager factory of the service host's server,
    /// shared by the services.
    /// </summary>
    public class GlobalContext : IGlobalContext
    {
        #region Static Member Data
        private static readonly Object s_lock = new Object();

        private static IServiceHostConfig s_config;

        private static IGlobalContext s_instance;
        #endregion // Static Member Data

        #region Properties
        /// <summary>
        /// The context of the server given to <see cref="Initialise"/>.
        /// </summary>
        public static IGlobalContext Instance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_instance == null)
                    {
                        if (s_config == null)
                            throw new InvalidOperationException("The global context has not been initialised with a service host configuration.");
                        s_instance = new GlobalContext(s_config);
                    }
                    return (s_instance);
                }
            }
        }

        public IDomainConfig DomainConfig { get; private set; }

        public ITransactionManagerFactory TransManagerFactory { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        private GlobalContext(IServiceHostConfig config)
        {
            this.DomainConfig = new DomainConfig(config);
            this.TransManagerFactory = new TransManagerFactory(this.DomainConfig, false);
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Sets the service host's server; another server than the current one gets a new
        /// context when <see cref="Instance"/> is next read.
        /// </summary>
        public static void Initialise(IServiceHostConfig config)
        {
            lock (s_lock)
            {
                if (Object.ReferenceEquals(s_config, config))
                    return;
                s_config = config;
                s_instance = null;
            }
        }
        #endregion // Static Methods
    } // GlobalContext
} // LORVIVIO.Pipeline.Automation.Database.Server.Context
