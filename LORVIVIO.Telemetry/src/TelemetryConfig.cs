using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORVIVIO.Telemetry.Extensibility;
using LORVIVIO.Telemetry.Logging;

namespace LORVIVIO.Telemetry
{
    /// <summary>
    /// Provides a configuration object used when providing configuration for the <see cref="TelemetryClient"/>
    /// </summary>
    public sealed class TelemetryConfig
    {
        /// <summary>
        /// Kept in insertion order, so initialisers run and modules start in the order they were
        /// added or listed in the config file.
        /// </summary>
        private readonly List<ITelemetryInitialiser> _initialisers;
        private readonly List<ITelemetryModule> _modules;
        private ITelemetrySystemLogger _logger;

        /// <summary>
        /// Initialises a new instance of the <see cref="TelemetryConfig"/> class.
        /// </summary>
        public TelemetryConfig()
        {
            // Starts with a no-op logger so internal logging never needs a null check.
            _logger = new NullTelemetrySystemLogger();
            _initialisers = new List<ITelemetryInitialiser>();
            _modules = new List<ITelemetryModule>();
        }

        /// <summary>
        /// Gets or sets the <see cref="ITelemetryChannel"/> which will be used to send telemetry data.
        /// Defaults to <see cref="Channels.MemoryBufferingChannel"/>.
        /// </summary>
        public ITelemetryChannel Channel { get; set; }

        /// <summary>
        /// Gets or sets the compartment key for use in the Maui Monitoring server.
        /// </summary>
        public string CompartmentKey { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ITelemetrySystemLogger"/> used for internal Telemetry message logging.
        /// </summary>
        public ITelemetrySystemLogger Logger
        {
            get { return _logger; }

            // Assigning null installs a no-op logger instead, so Logger is never null.
            set { _logger = value ?? new NullTelemetrySystemLogger(); }
        }

        /// <summary>
        /// Gets or sets the address of the Maui Monitoring server.
        /// </summary>
        public Uri ServiceAddress { get; set; }

        /// <summary>
        /// Gets the list of <see cref="ITelemetryInitialiser"/>.
        /// </summary>
        internal IReadOnlyList<ITelemetryInitialiser> Initialisers
        {
            // Wraps the live list without copying it, so initialisers added later show up through
            // a view taken earlier.
            get { return new ReadOnlyCollection<ITelemetryInitialiser>(_initialisers); }
        }

        /// <summary>
        /// Gets the list of <see cref="ITelemetryModule"/>.
        /// </summary>
        internal IReadOnlyList<ITelemetryModule> Modules
        {
            get { return new ReadOnlyCollection<ITelemetryModule>(_modules); }
        }

        /// <summary>
        /// Adds the <see cref="ITelemetryInitialiser"/> to list of <see cref="TelemetryConfig.Initialisers"/>.
        /// </summary>
        /// <param name="initialiser">The <see cref="ITelemetryInitialiser"/> to add.</param>
        public void AddInitialiser(ITelemetryInitialiser initialiser)
        {
            // Rejecting null here keeps every entry non-null for the loop that runs them on each
            // telemetry item.
            if (initialiser == null)
            {
                throw new ArgumentNullException("initialiser");
            }

            _initialisers.Add(initialiser);
        }

        /// <summary>
        /// Adds the <see cref="ITelemetryModule"/> to list of <see cref="TelemetryConfig.Modules"/>.
        /// </summary>
        /// <param name="module">The <see cref="ITelemetryModule"/> to add.</param>
        public void AddModule(ITelemetryModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException("module");
            }

            _modules.Add(module);
        }
    }
}
