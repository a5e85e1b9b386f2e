namespace LORVIVIO.Editor.Telemetry.Modules
{
    using System;
    using System.Collections.Generic;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Base.Logging.Targets;
    using LORVIVIO.Editor.Telemetry.Logging;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Telemetry.Extensibility;

    /// <summary>
    /// Tools log telemetry module.
    /// </summary>
    public class LogModule : ITelemetryModule
    {
        #region Fields
        /// <summary>
        /// The log levels to use for telemetry logging.
        /// </summary>
        private readonly IList<LogLevel> _logLevels;

        /// <summary>
        /// Logging object instance.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Telemetry client instance.
        /// </summary>
        private TelemetryClient _telemetryClient;

        /// <summary>
        /// Telemetry log target instance.
        /// </summary>
        private ILogTarget _telemetryLogTarget;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="LogModule"/> class.
        /// </summary>
        public LogModule()
        {
            // Default levels; any level not listed is filtered out before it reaches telemetry.
            _logLevels = new List<LogLevel>()
            {
                LogLevel.Error,
                LogLevel.Warning,
                LogLevel.Info
            };
            // Uses the shared application log.
            _log = LogFactory.ApplicationLog;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogModule"/> class.
        /// </summary>
        /// <param name="log">
        /// <see cref="ILog"/> to hook up telemetry for.
        /// </param>
        public LogModule(ILog log, IList<LogLevel> logLevels)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (logLevels == null)
            {
                throw new ArgumentNullException("logLevels");
            }

            // The list is copied so later changes by the caller do not alter the filter.
            _logLevels = new List<LogLevel>(logLevels);
            _log = log;
        }
        #endregion // Constructor(s)

        #region ITelemetryModule Interface Methods
        /// <summary>
        /// Initializes the module with given telemetry configuration.
        /// </summary>
        /// <param name="config">
        /// Telemetry configuration with which to initialize this module.
        /// </param>
        public void Initialise(TelemetryConfig config)
        {
            // Its own client over the shared config, so log events carry the same tagging
            // properties.
            _telemetryClient = new TelemetryClient(config);
            // The filter wrapper lets only the configured levels through to the telemetry target.
            _telemetryLogTarget = new FilterTargetWrapper(
                new TelemetryLogTarget(_telemetryClient), _logLevels);
            // Nothing detaches this target, so it stays attached for the life of the log.
            _log.AttachTarget(_telemetryLogTarget);
        }
        #endregion // ITelemetryModule Interface Methods
    } // LORVIVIO.Editor.Telemetry.Modules.LogModule {Class}
} // LORVIVIO.Editor.Telemetry.Modules {Namespace}
