using System.Collections.Generic;

namespace LORVIVIO.Telemetry.DataContracts
{
    /// <summary>
    /// A telemetry type that supports arbitrary metrics.
    /// </summary>
    public interface ISupportsMetrics
    {
        /// <summary>
        /// Gets a dictionary of application-defined metric key-value pairs.
        /// </summary>
        IDictionary<string, double> Metrics { get; }
    }
}
