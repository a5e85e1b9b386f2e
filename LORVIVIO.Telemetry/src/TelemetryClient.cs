using System;
using System.Collections.Generic;
using LORVIVIO.Telemetry.Channels;
using LORVIVIO.Telemetry.Config;
using LORVIVIO.Telemetry.DataContracts;
using LORVIVIO.Telemetry.DataContracts.Context;
using LORVIVIO.Telemetry.Extensibility;
using LORVIVIO.Telemetry.Logging;

namespace LORVIVIO.Telemetry
{
    /// <summary>
    /// Provides methods for sending telemetry data to Telemetry
    /// </summary>
    public sealed class TelemetryClient
    {
        private static readonly object DefaultConfigSyncRoot = new object();
        /// <summary>
        /// Volatile so that a thread outside the lock sees a fully built config once the reference
        /// is published.
        /// </summary>
        private static volatile TelemetryConfig _defaultConfig;
        private readonly TelemetryConfig _config;
        private readonly MessageSource _messageSource;
        private readonly TelemetryContext _context = new TelemetryContext();
        private readonly IDictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Initialises a new instance of the <see cref="TelemetryClient"/> class.
        /// </summary>
        /// <exception cref="System.IO.FileNotFoundException">
        /// A config wasn't provided and the 'Telemetry.config' doesn't exist.
        /// </exception>
        public TelemetryClient()
            : this(DefaultConfig)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TelemetryClient"/> class with the specified config.
        /// </summary>
        /// <param name="config">The <see cref="TelemetryConfig"/> contains values used to initialise specific attributes of this
        /// <see cref="TelemetryClient"/> class.</param>
        /// <exception cref="ArgumentNullException">The 'config' is null.</exception>
        public TelemetryClient(TelemetryConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Fills in a default channel on the caller's config object, so every client sharing
            // that config also shares this channel.
            if (config.Channel == null)
            {
                config.Channel = new MemoryBufferingChannel(config);
            }

            _config = config;
            // The message source reads Logger from the config each time, so a logger swapped in
            // later still receives messages.
            _messageSource = new MessageSource(config);
        }

        /// <summary>
        /// Gets the <see cref="TelemetryConfig"/> that was used to initialise this <see cref="TelemetryClient"/>.
        /// </summary>
        public TelemetryConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Gets the <see cref="TelemetryContext"/> which are set on all telemetry instances
        /// tracked by this <see cref="TelemetryClient"/>.
        /// </summary>
        public TelemetryContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Gets a mutable dictionary which are copied to all telemetry instances
        /// that support properties tracked by this <see cref="TelemetryClient"/>.
        /// </summary>
        public IDictionary<string, string> Properties
        {
            get { return _properties; }
        }

        private static TelemetryConfig DefaultConfig
        {
            get
            {
                // Double-checked lock: the config file is read at most once per process, and the
                // lock is taken only until then.
                if (_defaultConfig == null)
                {
                    lock (DefaultConfigSyncRoot)
                    {
                        if (_defaultConfig == null)
                        {
                            // If this throws, for example because the file is missing, nothing is
                            // cached and the next client created tries again.
                            _defaultConfig = TelemetryConfigFactory.CreateTelemetryConfigFromAppFile();
                        }
                    }
                }

                return _defaultConfig;
            }
        }

        /// <summary>
        /// Sends buffered telemetry messages to the underlying telemetry service.
        /// </summary>
        public void Flush()
        {
            _config.Channel.Flush();
        }

        /// <summary>
        /// Sends a dependency telemetry message. The specific values will be found within that message.
        /// </summary>
        /// <param name="dependencyName">The name of the dependency that was successfully called.</param>
        /// <param name="operationName">The specific operation, function or parent piece of work that was being excuted
        /// that required the successful call.</param>
        /// <param name="duration">The amount of time it took for the dependency to execute.</param>
        /// <param name="properties">A collection of additional properties that are to be sent with the dependency message.
        /// Value defaults to null.</param>
        /// <param name="metrics">A collection of additional metrics that are to be sent with the dependency message.
        /// Value defaults to null.</param>
        public void TrackDependency(string dependencyName, string operationName, TimeSpan duration,
                                    IDictionary<string, string> properties = null,
                                    IDictionary<string, double> metrics = null)
        {
            // A properties or metrics dictionary passed in becomes the telemetry's own, so the
            // later merge writes into the caller's dictionary.
            var t = new DependencyTelemetry(dependencyName, operationName, duration, properties, metrics);
            TrackDependency(t);
        }

        /// <summary>
        /// Sends a dependency telemetry message. The specific values will be found within that message.
        /// </summary>
        /// <param name="dependency">A <see cref="DependencyTelemetry"/> object whose member values specify the individual
        /// values that make up a dependency telemetry message.</param>
        public void TrackDependency(DependencyTelemetry dependency)
        {
            if (dependency == null)
            {
                throw new ArgumentNullException("dependency");
            }

            TrackTelemetryMessage(dependency);
        }

        /// <summary>
        /// Sends an event telemetry message. The specific values will be found within that message.
        /// </summary>
        /// <param name="name">An event name.</param>
        /// <param name="properties">A collection of additional properties that are to be sent with the event message.
        /// Value defaults to null.</param>
        /// <param name="metrics">A collection of additional metrics that are to be sent with the event message.
        /// Value defaults to null.</param>
        public void TrackEvent(string name, IDictionary<string, string> properties = null,
                               IDictionary<string, double> metrics = null)
        {
            var t = new EventTelemetry(name, properties, metrics);
            TrackEvent(t);
        }

        /// <summary>
        /// Sends an event telemetry message. The specific values will be found within that message.
        /// </summary>
        /// <param name="event">A <see cref="EventTelemetry"/> object whose member values specify the individual
        /// values that make up an event telemetry message.</param>
        public void TrackEvent(EventTelemetry @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            TrackTelemetryMessage(@event);
        }

        /// <summary>
        /// Sends an exception telemetry message. The specific values will be found within that message.
        /// </summary>
        /// <param name="ex">An <see cref="Exception"/> associated with the exception telemetry message.</param>
        /// <param name="properties">A collection of additional properties that are to be sent with the exception message.
        /// Value defaults to null.</param>
        /// <param name="metrics">A collection of additional metrics that are to be sent with the exception message.
        /// Value defaults to null.</param>
        public void TrackException(Exception ex, IDictionary<string, string> properties = null,
                                   IDictionary<string, double> metrics = null)
        {
            var t = new ExceptionTelemetry(ex, properties, metrics);
            TrackException(t);
        }

        /// <summary>
        /// Sends an exception telemetry message. The specific values will be found within that message.
        /// </summary>
        /// <param name="exception">A <see cref="ExceptionTelemetry"/> object whose member values specify the individual
        /// values that make up an exception telemetry message.</param>
        public void TrackException(ExceptionTelemetry exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            TrackTelemetryMessage(exception);
        }

        /// <summary>
        /// The order matters. Client-level values go in first, but only where the item has none.
        /// Initialisers then fill the gaps still left. The timestamp is set last, so an initialiser
        /// cannot change it.
        /// </summary>
        private void TrackTelemetryMessage(ITelemetry telemetry)
        {
            MergeGlobalPropertiesIfSupported(telemetry);
            MergeGlobalContext(telemetry);
            RunTelemetryThroughInitialisers(telemetry);
            SetSystemDrivenTelemetryProperties(telemetry);
            SendTelemetryViaChannel(telemetry);
        }

        /// <summary>
        /// Checks if the supplied telemetry instance implements <see cref="ISupportsProperties"/>.
        /// If it does then this function will merge the set of global properties into telemetry instance.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        private void MergeGlobalPropertiesIfSupported(ITelemetry telemetry)
        {
            var supportProperties = telemetry as ISupportsProperties;
            if (supportProperties != null)
            {
                MergeGlobalProperties(supportProperties);
            }
        }

        /// <summary>
        /// Merges the global properties into the supplied telemetry property object.
        /// </summary>
        /// <param name="telemetry">The telemetry object who's properties will be merged will the global properties.</param>
        private void MergeGlobalProperties(ISupportsProperties telemetry)
        {
            // Values already on the item win. A global property whose key is already present is
            // skipped, not overwritten.
            foreach (KeyValuePair<string, string> pair in Properties)
            {
                if (!telemetry.Properties.ContainsKey(pair.Key))
                {
                    telemetry.Properties.Add(pair);
                }
            }
        }

        /// <summary>
        /// Copies the global context to the supplied telemetry object. Any context
        /// member values that are null will be preserved.
        /// </summary>
        /// <param name="telemetry">The telemetry instance the context will be copied to.</param>
        private void MergeGlobalContext(ITelemetry telemetry)
        {
            // CopyFrom fills only members that are null on the item, so values set by the caller
            // or initialiser are kept.
            telemetry.Context.CopyFrom(Context);

            // this ensures that if telemetry's context member value is null but
            // the global context member value is set then telemetry will be set to that
            // global setting.
            if (telemetry.Context.CompartmentKey == null)
            {
                telemetry.Context.CompartmentKey = _config.CompartmentKey;
            }

            if (telemetry.Context.ServiceAddress == null)
            {
                telemetry.Context.ServiceAddress = _config.ServiceAddress;
            }
        }

        /// <summary>
        /// Runs the telemetry instance against each user supplied initialiser.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        private void RunTelemetryThroughInitialisers(ITelemetry telemetry)
        {
            foreach (ITelemetryInitialiser initializer in Config.Initialisers)
            {
                // Each initialiser runs in its own try block, so one that fails does not stop the
                // rest from running.
                try
                {
                    initializer.Initialise(telemetry);
                }
                catch (Exception ex)
                {
                    // Suppress all exceptions from the initializer because the initializer should not make callers to the TrackXXX() APIs fail.
                    Type type = initializer.GetType();
                    _messageSource.FailedToExecuteInitialiser(type.FullName, ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets any client controlled telemetry properties.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        private void SetSystemDrivenTelemetryProperties(ITelemetry telemetry)
        {
            // Overwrites any timestamp the caller set. The value is the time of tracking, in UTC.
            telemetry.Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Sends the telemetry instance to the Maui Monitoring services.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to send.</param>
        private void SendTelemetryViaChannel(ITelemetry telemetry)
        {
            // The constructor always sets a channel. This guard only matters if Channel is set
            // back to null on the config afterwards.
            _config.Channel?.Send(telemetry);
        }
    }
}
