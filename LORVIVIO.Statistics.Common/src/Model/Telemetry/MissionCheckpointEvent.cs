using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// MissionCheckpoint telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MissionCheckpointEvent : TelemetryEvent
    {
    } // MissionCheckpointEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
