using System;
using System.Collections.Generic;
using LORVIVIO.Telemetry.DataContracts.Context;

namespace LORVIVIO.Telemetry.DataContracts
{
    /// <summary>
    /// Provide events telemetry data to Telemetry.
    /// </summary>
    public class EventTelemetry : ITelemetry, ISupportsMetrics, ISupportsProperties
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="EventTelemetry"/> class.
        /// </summary>
        public EventTelemetry()
            : this(null)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="EventTelemetry"/> class and assigns all member values.
        /// </summary>
        /// <param name="name">The event name.</param>
        /// <param name="properties">The event properties.</param>
        /// <param name="metrics">The event metrics.</param>
        public EventTelemetry(string name, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            // The name is not checked, so null is allowed; the parameterless constructor uses it.
            Name = name;
            Context = new TelemetryContext();
            // Caller dictionaries are stored by reference. Merged global properties and
            // initialiser values end up in them.
            Metrics = metrics ?? new Dictionary<string, double>();
            // Properties is never null, which the global property merge relies on.
            Properties = properties ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the context for the telemetry message.
        /// </summary>
        public TelemetryContext Context { get; }

        /// <summary>
        /// Gets or sets the event name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets an editable collection for the telemetry properties.
        /// </summary>
        public IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Gets an editable collection for the telemetry metrics.
        /// </summary>
        public IDictionary<string, double> Metrics { get; }

        /// <summary>
        /// Gets or sets an integer value that can be used to identify the order in which telemetry messages arrive at the server.
        /// The value is set using the <see cref="LORVIVIO.Telemetry.Initialisers.SequenceIdPropertyInitialiser"/>.
        /// </summary>
        public long SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the UTC DateTime value when this telemetry instance was sent to the Maui Monitoring server.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
