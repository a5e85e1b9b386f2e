namespace LORVIVIO.Editor.Telemetry
{
    using System.Collections.Generic;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Editor.Telemetry.Modules;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Telemetry.Extensibility;

    /// <summary>
    /// Telemetry module factory methods.
    /// </summary>
    public static class TelemetryModuleFactory
    {
        #region Public Static Methods

        /// <summary>
        /// Adds a new instance of the <see cref="LogModule" /> class to the specified client config.
        /// </summary>
        /// <param name="client">
        /// <see cref="TelemetryClient" /> to add telemetry module to.
        /// </param>
        /// <returns>
        /// Newly created LogModule instance as an <see cref="ITelemetryModule" />.
        /// </returns>
        public static ITelemetryModule AddLogModule(this TelemetryClient client)
        {
            // The module is registered with the config before it is initialised; Initialise builds
            // its own client from that same config.
            ITelemetryModule module = new LogModule();
            client.Config.AddModule(module);
            // Each call creates and attaches another log target, so calling this twice sends every
            // log message twice.
            module.Initialise(client.Config);

            return module;
        }

        /// <summary>
        /// Adds a new instance of the <see cref="LogModule" /> class to the specified client config.
        /// </summary>
        /// <param name="client">
        /// <see cref="TelemetryClient" /> to add telemetry module to.
        /// </param>
        /// <param name="log">
        /// <see cref="ILog" /> to hook up telemetry for.
        /// </param>
        /// <param name="logLevels">
        /// The log levels to use.
        /// </param>
        /// <returns>
        /// Newly created LogModule instance as an <see cref="ITelemetryModule" />.
        /// </returns>
        public static ITelemetryModule AddLogModule(this TelemetryClient client, ILog log, IList<LogLevel> logLevels)
        {
            // Null log or level list throws from the LogModule constructor before anything is
            // registered.
            ITelemetryModule module = new LogModule(log, logLevels);
            client.Config.AddModule(module);
            module.Initialise(client.Config);

            return module;
        }

        /// <summary>
        /// Adds a new instance of the <see cref="CommandManagerModule"/> class to the specified client config.
        /// </summary>
        /// <param name="client">
        /// The telemetry client to add telemetry module to.
        /// </param>
        /// <returns>
        /// Newly created CommandManager instance as an <see cref="ITelemetryModule" />.
        /// </returns>
        public static ITelemetryModule AddCommandManagerModule(this TelemetryClient client, System.Windows.UIElement attachedUiElement)
        {
            // Throws ArgumentNullException for a null element before the config is touched.
            ITelemetryModule module = new CommandManagerModule(attachedUiElement);
            client.Config.AddModule(module);
            // Initialise subscribes a handler on the element; calling this twice for one element
            // records every command twice.
            module.Initialise(client.Config);

            return module;
        }

        #endregion // Public Static Methods
    } // TelemetryModuleFactory
} // LORVIVIO.Editor.Telemetry
