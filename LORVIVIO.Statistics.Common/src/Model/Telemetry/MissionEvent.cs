using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Mission telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MissionEvent : TelemetryEvent
    {
    } // MissionEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
