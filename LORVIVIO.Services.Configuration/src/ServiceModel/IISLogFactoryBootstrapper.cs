using System;
using System.IO;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Services.Configuration.ServiceModel
{

    /// <summary>
    /// Sets up the <see cref="LogFactory"/> application log for services that a web server hosts,
    /// where no program start does it.
    /// </summary>
    public class IISLogFactoryBootstrapper
    {
        #region Member Data
        private readonly String _defaultRoot;

        private readonly Object _lock = new Object();

        private bool _initialised;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying the directory the log folders are made under.
        /// </summary>
        public IISLogFactoryBootstrapper(String defaultRoot)
        {
            this._defaultRoot = defaultRoot;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Initialises the application log under "{root}/{appName}[/{serverName}]" (once until
        /// <see cref="Shutdown"/>), and sets the log level when one is given.
        /// </summary>
        public void Initialise(String appName, String serverName, LogLevel? logLevel)
        {
            lock (this._lock)
            {
                if (this._initialised)
                    return;

                String logDirectory = Path.Combine(this._defaultRoot, appName);
                if (!String.IsNullOrEmpty(serverName))
                    logDirectory = Path.Combine(logDirectory, serverName);

                LogFactory.Initialize(logDirectory, false);
                if (logLevel.HasValue)
                    LogFactory.CurrentLogLevel = logLevel.Value;
                this._initialised = true;
            }
        }

        /// <summary>
        /// Writes out and shuts down the application log.
        /// </summary>
        public void Shutdown()
        {
            lock (this._lock)
            {
                if (!this._initialised)
                    return;

                LogFactory.ApplicationShutdown();
                this._initialised = false;
            }
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Services.Configuration.ServiceModel namespace
