/*
 * Runs a periodic cleanup that deletes top-level subdirectories of the tools log directory whose
 * last write time is earlier than a cutoff. OnStart loads a parameter file, stores the config and
 * log in fields, and starts a DispatcherTimer whose Tick handler is ClearOldLogFilesTask; OnStop
 * stops that timer. Each tick reloads the parameters and resets the timer interval from them. It
 * then collects stale directories through GetOldLogDirectories and deletes each one recursively,
 * skipping any that fail. The parameter dictionary is shared state replaced on every reload, so
 * GetOldLogDirectories reads the values loaded at the start of the same tick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Base.Windows;
using LORVIVIO.Base.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.ToolsService.Contracts;
using LORVIVIO.ToolsService.Resources;

namespace LORVIVIO.ToolsService.Services
{

    /// <summary>
    /// Exported to MEF as IToolsService, so the ImportMany list in ToolsServiceApp picks this class
    /// up from its catalogs without any explicit registration.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IToolsService))]
    internal class LogDirectoryMaintenanceService : ToolsServiceBase
    {
        #region Constants
        /// <summary>
        /// Resolved against config.ToolsConfigDirectory in ReloadParameters; the file is optional.
        /// </summary>
        private const String ParamFilename = @"services\LogDirectoryMaintenanceService.meta";
        private const String ParamLogAge = "Log Age";
        /// <summary>
        /// Seconds; 1814400 / 86400 gives a default maximum age of 21 days.
        /// </summary>
        private const int ParamLogAgeDefault = 1814400;
        private const String ParamCheckFrequency = "Check Frequency";
        /// <summary>
        /// Seconds between ticks; 3600 gives one check per hour by default.
        /// </summary>
        private const int ParamCheckFrequencyDefault = 3600;
        private const String ParamMaximumFilesPerIteration = "Maximum Files Per Iteration";
        private const int ParamMaximumFilesPerIterationDefault = 1000;
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Parameters object read from config-build parameter file.
        /// </summary>
        private ParameterDictionary _parameters;

        /// <summary>
        /// Created in OnStart; it stays null if OnStart threw before reaching that point, which is
        /// why OnStop tests it.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// Application configuration object
        /// </summary>
        private IConfig _config;

        /// <summary>
        /// Global log instance for the timer callback.
        /// </summary>
        private IUniversalLog _log;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public LogDirectoryMaintenanceService()
        {
            this.ServiceName = StringTable.LogDirectoryMaintenanceServiceName;
            this.Description = StringTable.LogDirectoryMaintenanceServiceDescription;
        }
        #endregion // Constructor(s)

        #region ToolsServiceBase Overridden Methods
        /// <summary>
        /// Service implementation for starting the service.
        /// </summary>
        /// <param name="log"></param>
        protected override void OnStart(IUniversalLog log, IConfig config)
        {
            log.DebugCtx(this.ServiceName, "LogDirectoryMaintenanceService::OnStart()");

            try
            {
                // Load up our configuration parameters file.
                this.ReloadParameters(config);
                // Used only to size the first interval; each tick reads this parameter again.
                int interval = 
                    this._parameters.GetParameter<int>(ParamCheckFrequency, ParamCheckFrequencyDefault);

                // Configure our periodic task globals.
                this._config = config;
                this._log = log;
                // _config and _log are set before the timer starts because the Tick handler reads
                // both and has no other way to reach them.
                this._dispatcherTimer = new DispatcherTimer();
                this._dispatcherTimer.Interval = TimeSpan.FromSeconds(interval);
                this._dispatcherTimer.Tick += this.ClearOldLogFilesTask;

                // Start our periodic task.
                this._dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                // Any exception here is logged and swallowed; if it came before the timer started,
                // no cleanup runs for the life of the service.
                log.ToolExceptionCtx(this.ServiceName, ex, "Exception starting service.");
            }
        }

        /// <summary>
        /// Service implementation for when service is stopping.
        /// </summary>
        /// <param name="log"></param>
        protected override void OnStop(IUniversalLog log)
        {
            log.DebugCtx(this.ServiceName, "LogDirectoryMaintenanceService::OnStop()");

            // Stop our dispatch timer.
            if (this._dispatcherTimer != null)
            {
                this._dispatcherTimer.Stop();
            }
        }
        #endregion // ToolsServiceBase Overridden Methods

        #region Private Methods
        private void ReloadParameters(IConfig config)
        {
            String filename = Path.Combine(config.ToolsConfigDirectory, ParamFilename);
            if (File.Exists(filename))
            {
                this._parameters = ParameterDictionary.Load(filename);
            }
            else 
            {
                // An empty dictionary rather than null, so GetParameter calls on _parameters still
                // have an object to run on when the file is absent.
                this._parameters = new ParameterDictionary();
            }
        }
        #endregion // Private Methods

        #region Event Handlers
        /// <summary>
        /// Dispatch Timer callback to clear old log files.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearOldLogFilesTask(Object sender, EventArgs e)
        {
            // Reload paramaters, configure frequency of callbacks.
            ReloadParameters(this._config);
            int interval =
                this._parameters.GetParameter<int>(ParamCheckFrequency, ParamCheckFrequencyDefault);
            // Reloading on each tick lets edits to the parameter file change the check frequency
            // and log age without restarting the service; the new interval governs later ticks.
            this._dispatcherTimer.Interval = TimeSpan.FromSeconds(interval);

            this._log.MessageCtx(this.ServiceName, "Checking Log Directory for out of date log files.");
            IEnumerable<String> files;
            try
            {
                // The full list is built before any deletion starts, so a failure while listing
                // the log directory ends this tick with nothing deleted.
                files = GetOldLogDirectories(this._config);
            }
            catch (System.IO.IOException ex)
            {
                this._log.ToolExceptionCtx(this.ServiceName, ex, "Exception reading log directory.");
                return;
            }
            foreach (String path in files)
            {
                try
                {
                    // The recursive flag removes the directory together with every file and
                    // subdirectory inside it.
                    Directory.Delete(path, true); 
                }
                catch (System.IO.IOException)
                {
                    // An IOException on one folder skips only that folder, and it is tried again
                    // on a later tick.
                    continue;
                }
                catch (System.UnauthorizedAccessException)
                {
                    // A folder holding a read-only or inaccessible file is skipped the same way.
                    continue;
                }
            }
        }
        #endregion // Event Handlers

        #region Private Methods
        /// <summary>
        /// Retrieve enumerable of out of date log sub-directory paths.
        /// </summary>
        /// <param name="config"></param>
        private IEnumerable<String> GetOldLogDirectories(IConfig config)
        {
            // Example: with the default 1814400 seconds, a tick at noon gives a cutoff of noon 21
            // days earlier.
            int secs = this._parameters.GetParameter<int>(ParamLogAge, ParamLogAgeDefault);
            DateTime cutoff = (DateTime.Now - TimeSpan.FromSeconds(secs));
            int maximum = this._parameters.GetParameter<int>(
                ParamMaximumFilesPerIteration, ParamMaximumFilesPerIterationDefault);

            IList<String> results = new List<String>();
            // Only immediate subdirectories are examined; loose files in the log directory itself
            // are never selected. A missing log directory throws DirectoryNotFoundException, an
            // IOException that the caller catches.
            IEnumerable<String> dirs = Directory.GetDirectories(config.ToolsLogsDirectory, "*.*", SearchOption.TopDirectoryOnly);
            foreach (String path in dirs)
            {
                try
                {
                    // This is the directory's own last write time, not that of the newest file
                    // nested inside it.
                    DateTime writeTime = Directory.GetLastWriteTime(path);
                    if (writeTime.IsEarlierThan(cutoff))
                    {
                        results.Add(path);
                    }
                }
                catch (System.IO.IOException)
                {
                    // A directory whose time cannot be read is left out of this tick's list
                    // instead of aborting the scan.
                    continue;
                }
            }
            return (results);
        }
        #endregion // Private Methods
    } // LogDirectoryMaintenanceService
} // LORVIVIO.ToolsService.Services
