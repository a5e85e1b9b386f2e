using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Vehicle telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VehicleEvent : TelemetryEvent
    {
    } // VehicleEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
