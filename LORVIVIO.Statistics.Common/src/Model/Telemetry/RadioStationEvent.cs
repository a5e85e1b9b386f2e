using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// RadioStation telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RadioStationEvent : TelemetryEvent
    {
    } // RadioStationEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
