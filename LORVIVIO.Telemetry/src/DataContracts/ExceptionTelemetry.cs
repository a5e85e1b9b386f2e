using System;
using System.Collections.Generic;
using LORVIVIO.Telemetry.DataContracts.Context;

namespace LORVIVIO.Telemetry.DataContracts
{
    /// <summary>
    /// Provide exception telemetry data to Telemetry.
    /// </summary>
    public class ExceptionTelemetry : ITelemetry, ISupportsMetrics, ISupportsProperties
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ExceptionTelemetry"/> class.
        /// </summary>
        public ExceptionTelemetry()
            : this(null)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ExceptionTelemetry"/> class and assigns all member values.
        /// </summary>
        /// <param name="ex">The exception object.</param>
        /// <param name="properties">The exception properties.</param>
        /// <param name="metrics">The exception metrics.</param>
        public ExceptionTelemetry(Exception ex, IDictionary<string, string> properties = null,
                                  IDictionary<string, double> metrics = null)
        {
            // The exception may be null; the parameterless constructor passes null.
            Exception = ex;
            Context = new TelemetryContext();
            // Stored by reference when given. Otherwise an empty dictionary is created, so neither
            // collection is ever null.
            Metrics = metrics ?? new Dictionary<string, double>();
            // Global properties merged in later are added to this same dictionary object.
            Properties = properties ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the context for the telemetry message.
        /// </summary>
        public TelemetryContext Context { get; }

        /// <summary>
        /// Gets or sets the exception object.
        /// </summary>
        public Exception Exception { get; set; }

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
