using System;
using System.Collections.Generic;
using LORVIVIO.Telemetry.DataContracts.Context;

namespace LORVIVIO.Telemetry.DataContracts
{
    /// <summary>
    /// The purpose of dependency telemetry is to represent the external communications between your service and other resources.
    /// e.g. a database, external web server, CDN, etc.
    /// </summary>
    public class DependencyTelemetry : ITelemetry, ISupportsMetrics, ISupportsProperties
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DependencyTelemetry"/> class.
        /// </summary>
        public DependencyTelemetry()
            : this(null, null, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DependencyTelemetry"/> class and assigns all member values.
        /// </summary>
        /// <param name="dependencyName">The name of the dependency that was successfully called.</param>
        /// <param name="operationName">The specific operation, function or parent piece of work that was being excuted that required the
        /// successful call.</param>
        /// <param name="duration">The amount of time it took for the dependency to execute.</param>
        /// <param name="properties">A collection of properties associated with this telemetry method call.</param>
        /// <param name="metrics">A collection of metrics associated with this telemetry method call.</param>
        public DependencyTelemetry(string dependencyName, string operationName, TimeSpan duration,
                                   IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            // Every argument may be null or zero; nothing is checked here. The parameterless
            // constructor passes null names and TimeSpan.Zero.
            DependencyName = dependencyName;
            OperationName = operationName;
            Duration = duration;
            Context = new TelemetryContext();
            // A dictionary passed in is stored as-is, not copied, so later changes on either side
            // are seen by both.
            Metrics = metrics ?? new Dictionary<string, double>();
            // Properties is never null, so the client can merge global properties without a null
            // check.
            Properties = properties ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the context for the telemetry message.
        /// </summary>
        public TelemetryContext Context { get; }

        /// <summary>
        /// Gets or sets the name of the dependency that was successfully called.
        /// </summary>
        public string DependencyName { get; set; }

        /// <summary>
        /// Gets or sets the duration for which dependency was executed.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets the specific operation, function or parent piece of work that was being excuted when the
        /// successful dependency call was made.
        /// </summary>
        public string OperationName { get; set; }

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
