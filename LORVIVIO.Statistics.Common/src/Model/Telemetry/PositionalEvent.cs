using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Positional telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PositionalEvent : TelemetryEvent
    {
    } // PositionalEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
