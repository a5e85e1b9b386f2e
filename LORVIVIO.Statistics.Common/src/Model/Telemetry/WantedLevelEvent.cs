using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// WantedLevel telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WantedLevelEvent : TelemetryEvent
    {
    } // WantedLevelEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
