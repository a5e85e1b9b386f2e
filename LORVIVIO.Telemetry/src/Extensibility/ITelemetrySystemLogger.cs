namespace LORVIVIO.Telemetry.Extensibility
{
    /// <summary>
    /// A telemetry logger that enables writing telemetry messages out to the system logging channel.
    /// </summary>
    public interface ITelemetrySystemLogger
    {
        /// <summary>
        /// Handles the susbscription of a system logging message.
        /// </summary>
        /// <param name="message">
        /// The message instance containing the message data.
        /// </param>
        void HandleMessage(Logging.LogMessage message);
    }
}
