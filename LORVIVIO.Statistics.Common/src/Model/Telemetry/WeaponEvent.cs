using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Weapon telemetry event model object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WeaponEvent : TelemetryEvent
    {
    } // WeaponEvent
} // LORVIVIO.Statistics.Common.Model.Telemetry
