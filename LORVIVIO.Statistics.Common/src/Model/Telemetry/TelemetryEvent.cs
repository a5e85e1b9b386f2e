/*
 * Base of the telemetry event entities, holding a metric and a timestamp; the KnownType list lets
 * a TelemetryEvent field or collection hold any listed subclass under data-contract serialisation.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Base telemetry event class.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(CutsceneEvent)),
     KnownType(typeof(DeathEvent)),
     KnownType(typeof(MissionCheckpointEvent)),
     KnownType(typeof(MissionEvent)),
     KnownType(typeof(PerformanceEvent)),
     KnownType(typeof(PositionalEvent)),
     KnownType(typeof(RadioStationEvent)),
     KnownType(typeof(VehicleEvent)),
     KnownType(typeof(WantedLevelEvent)),
     KnownType(typeof(WeaponEvent))]
    [ReportType(Enum="ExtractTelemetryReport", StatsEnumNamespace="LORVIVIO.Statistics.Common.Dto.Telemetry.Raw")]
    public class TelemetryEvent
    {
        #region Properties
        /// <summary>
        /// No DataMember, so the id is neither written nor read by data-contract serialisation.
        /// </summary>
        public Int64 Id { get; set; }

        [DataMember]
        public TelemetryMetric Metric { get; set; }
        [DataMember]
        public DateTime Timestamp { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry
