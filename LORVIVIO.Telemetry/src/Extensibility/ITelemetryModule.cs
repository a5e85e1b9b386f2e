namespace LORVIVIO.Telemetry.Extensibility
{
    /// <summary>
    /// Represents a component that implements initialisation logic.
    /// </summary>
    public interface ITelemetryModule
    {
        /// <summary>
        /// Initialises the specified telemetry configuration.  An implementation can use the specified
        /// instance of the <see cref="LORVIVIO.Telemetry.TelemetryConfig"/> class and the settings within it to
        /// initialise the component.
        /// </summary>
        void Initialise(TelemetryConfig config);
    }
}
