/*
 * Base telemetry event carrying a timestamp, a metric and a mission name. The KnownType list lets
 * a data contract serializer write and read any listed subclass wherever a TelemetryEventDto is
 * declared. A new event subclass must be added there, or serializing it through the base type
 * fails.
 */
namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;

    [DataContract]
    [KnownType(typeof(WeaponEventDto))]
    [KnownType(typeof(PerformanceEventDto))]
    [KnownType(typeof(VehicleEventDto))]
    [KnownType(typeof(RadioStationEventDto))]
    [KnownType(typeof(PositionalEventDto))]
    [KnownType(typeof(DeathEventDto))]
    [KnownType(typeof(WantedLevelEventDto))]
    [KnownType(typeof(EmergencyServicesEventDto))]
    [KnownType(typeof(CutsceneEventDto))]
    [KnownType(typeof(MissionEventDto))]
    [KnownType(typeof(CheckpointEventDto))]
    public class TelemetryEventDto : DtoBase
    {
        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public Enums.TelemetryMetricDto Metric { get; set; }

        [DataMember]
        public String MissionName { get; set; }
    } // TelemetryEventDto
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Events namespace
