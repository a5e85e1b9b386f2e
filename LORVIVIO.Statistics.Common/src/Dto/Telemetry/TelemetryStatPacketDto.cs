/*
 * One telemetry packet: its index within the file, date, gamer, build, platform and level,
 * optional attempt and multiplayer session ids, and the list of stats it holds. The KnownType list
 * lets the data-contract serialiser read and write TelemetryStats as a polymorphic list of the
 * listed subclasses; a stat subclass added without an entry here cannot be carried through that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Raw;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry
{
    /// <summary>
    /// Telemetry Stat Packet DTO object; used for JSON deserialisation between the
    /// Web-Service and our Entity objects.
    /// </summary>
    [DataContract,
     KnownType(typeof(TelemetryMemoryStoresDto)),
     KnownType(typeof(TelemetryMemoryPoolsDto)),
     KnownType(typeof(TelemetryMemorySkeletonDto)),
     KnownType(typeof(TelemetryCutsceneStatDto)),
     KnownType(typeof(TelemetryCaptureFpsStatDto)),
     KnownType(typeof(TelemetryCaptureGpuStatDto)),
     KnownType(typeof(TelemetryCaptureCpuStatDto)),
     KnownType(typeof(TelemetryCaptureThreadStatDto)),
     KnownType(typeof(TelemetryCaptureStreamingMemoryStatDto)),
     KnownType(typeof(TelemetryCaptureDrawListStatDto)),
     KnownType(typeof(TelemetryCaptureScriptMemoryStatDto)),
     KnownType(typeof(TelemetryCapturePedAndVehicleStatDto)),
     KnownType(typeof(TelemetryCoordStatDto)),
     KnownType(typeof(TelemetryCoordDeathStatDto)),
     KnownType(typeof(TelemetryCoordFpsStatDto)),
     KnownType(typeof(TelemetryCoordDrawListsStatDto)),
     KnownType(typeof(TelemetryCoordMemShortfallDto)),
     KnownType(typeof(TelemetryCoordVehicleStatDto)),
     KnownType(typeof(TelemetryVehicleDistanceStatDto)),
     KnownType(typeof(TelemetryCoordWantedLevelStatDto)),
     KnownType(typeof(TelemetryCoordEmergencySvcsStatDto)),
     KnownType(typeof(TelemetryCoordWeaponStatDto)),
     KnownType(typeof(TelemetryCoordShapeTestDto)),
     KnownType(typeof(TelemetryCoordPlayerInjuredDto)),
     KnownType(typeof(TelemetryClipDto)),
     KnownType(typeof(TelemetryRadioStationStatDto)),
     KnownType(typeof(TelemetryShopPurchaseStatDto)),
     KnownType(typeof(TelemetryWeaponStatDto)),
     KnownType(typeof(TelemetryMissionStatDto)),
     KnownType(typeof(TelemetryMissionOverStatDto)),
     KnownType(typeof(TelemetryMissionCheckpointStatDto)),
     KnownType(typeof(TelemetryMpSessionStatDto)),
     KnownType(typeof(TelemetryMpSessionInfoStatDto)),
     KnownType(typeof(TelemetryMpMatchStatDto)),
     KnownType(typeof(TelemetryMpPostMatchBlobDto)),
     KnownType(typeof(CrateDropMission)),
     KnownType(typeof(HoldUpMission)),
     KnownType(typeof(ImportExportMission)),
     KnownType(typeof(RaceToPointMission)),
     KnownType(typeof(ProstituteMission)),
     KnownType(typeof(SecurityVanMission))
    ]
    public class TelemetryStatPacketDto
    {
        #region Properties
        /// <summary>
        /// Index of the packet in the file; gets set at read time on transfer to
        /// entity objects.
        /// </summary>
        [DataMember]
        public uint PacketIdx { get; set; }

        // Packet date; a non-nullable DateTime, so if never set it holds DateTime.MinValue.
        [DataMember]
        public DateTime Date { get; set; }

        // The gamer, build and level the packet belongs to are identified by signed 64-bit
        // integers.
        [DataMember]
        public Int64 GamerId { get; set; }

        [DataMember]
        public Int64 BuildId { get; set; }

        // Packet-level platform; TelemetryStatFileDto and Gamer carry their own Platform values,
        // and nothing here ties them together.
        [DataMember]
        public LORVIVIO.Platform.Platform Platform { get; set; }

        [DataMember]
        public Int64 LevelId { get; set; }

        // Nullable, so a packet where no attempt is set stays null rather than 0.
        [DataMember]
        public UInt64? AttemptIdentifier { get; set; }

        // Same UInt64 width as TelemetryMpSessionStatDto.SessionId, so the two can be compared
        // directly; null when not set.
        [DataMember]
        public UInt64? MultiplayerSessionId { get; set; }

        #region Child Stat Collections
        /// <summary>
        /// All telemetry stats within this packet (within a single region).
        /// </summary>
        [DataMember]
        public List<TelemetryStatDto> TelemetryStats { get; set; }
        #endregion // Child Stat Collections
        #endregion // Properties
    } // TelemetryStatPacketDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry
