/*
 * Declares the events the telemetry code can log: initialiser failures, server errors while
 * processing messages, an unset compartment key or service address, and server error responses.
 */
namespace LORVIVIO.Telemetry.Logging
{
    public interface IMessageSource
    {
        void FailedToExecuteInitialiser(string initialiserName, string message);

        void ServerErrorProcessingTelemetryMessages(string message);

        void TelemetryCompartmentKeyNotSet();

        void TelemetryServiceAddressNotSet();

        /// <summary>
        /// Takes the status as an int, while every other detail of the error response is passed as
        /// a string.
        /// </summary>
        void ServerErrorResponseReceived(
            string operation,
            string error,
            string index,
            string type,
            int status);
    }
}
