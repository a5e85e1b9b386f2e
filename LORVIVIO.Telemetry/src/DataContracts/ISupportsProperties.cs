using System.Collections.Generic;

namespace LORVIVIO.Telemetry.DataContracts
{
    /// <summary>
    /// A telemetry type that supports arbitrary properties.
    /// </summary>
    public interface ISupportsProperties
    {
        /// <summary>
        /// Gets a dictionary of application-defined property key-value pairs.
        /// </summary>
        IDictionary<string, string> Properties { get; }
    }
}
