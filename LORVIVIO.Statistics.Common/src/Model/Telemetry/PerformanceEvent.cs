using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Performance telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerformanceEvent : TelemetryEvent
    {
    } // PerformanceEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
