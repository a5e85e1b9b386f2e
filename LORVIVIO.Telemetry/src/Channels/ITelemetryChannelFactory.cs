/*
 * Declares a contract that turns a TelemetryConfig into an ITelemetryChannel.
 */
namespace LORVIVIO.Telemetry.Channels
{
    using LORVIVIO.Telemetry.Extensibility;

    public interface ITelemetryChannelFactory
    {
        ITelemetryChannel CreateChannel(TelemetryConfig config);
    }
}
