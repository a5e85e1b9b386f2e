using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.Telemetry.Logging
{
    /// <summary>
    /// Provides an empty/null based logging type used for internal systems logging within the Monitoring client.
    /// </summary>
    class NullTelemetrySystemLogger : ITelemetrySystemLogger
    {
        /// <summary>
        /// Processes the supplied message and takes appropriate action.
        /// </summary>
        /// <param name="message">The message object containing the log message details.</param>
        public void HandleMessage(LogMessage message)
        {
        }
    }
}
