using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Death telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeathEvent : TelemetryEvent
    {
    } // DeathEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
