using System;
using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.Telemetry.Initialisers
{
    /// <summary>
    /// Provides a telemetry initialiser which identified the operating system and name of the device the application is
    /// running on.
    /// </summary>
    public sealed class DeviceContextInitialiser : ITelemetryInitialiser
    {
        /// <summary>
        /// Processes the provided telemetry instance which the Device context properties and can also optionally modify
        /// other values.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        public void Initialise(ITelemetry telemetry)
        {
            // Fills only null values, so a device set by the caller or client context is kept.
            if (telemetry.Context.Device.Id == null)
            {
                telemetry.Context.Device.Id = Environment.MachineName;
            }

            if (telemetry.Context.Device.OperatingSystem == null)
            {
                // VersionString is the full descriptive string, including the platform name, not
                // just the numbers.
                telemetry.Context.Device.OperatingSystem = Environment.OSVersion.VersionString;
            }
        }
    }
}
