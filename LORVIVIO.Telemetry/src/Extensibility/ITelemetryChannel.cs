using System;

namespace LORVIVIO.Telemetry.Extensibility
{
    /// <summary>
    /// Represents a destination for sending telemetry messages.
    /// </summary>
    public interface ITelemetryChannel : IDisposable
    {
        /// <summary>
        /// Ensures that all telemetry events are sent.
        /// </summary>
        void Flush();

        /// <summary>
        /// Sends an item of telemetry.
        /// </summary>
        /// <param name="telemetry">The telemetry item to send.</param>
        void Send(ITelemetry telemetry);
    }
}
