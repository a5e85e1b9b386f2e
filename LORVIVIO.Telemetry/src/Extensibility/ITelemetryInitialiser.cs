namespace LORVIVIO.Telemetry.Extensibility
{
    /// <summary>
    /// Represents a component that is called for every telemetry item before it is collected and sent by Telemetry. 
    /// Implement this interface to enrich the telemetry item with additional information or
    /// override existing information.
    /// </summary>
    public interface ITelemetryInitialiser
    {
        /// <summary>
        /// Initialises the specified telemetry item.
        /// </summary>
        void Initialise(ITelemetry telemetry);
    }
}
