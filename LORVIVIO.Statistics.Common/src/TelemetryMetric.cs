namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Kind of a telemetry sample.
    /// </summary>
    public enum TelemetryMetric
    {
        Unknown
    } // TelemetryMetric
} // LORVIVIO.Statistics.Common namespace
