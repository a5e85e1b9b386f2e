using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Events;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Playthrough
{
    /// <summary>
    /// Summary of one playthrough, built from its game sessions, mission attempts, cutscene views
    /// and raw telemetry events; it derives from DtoBase, not EntityDtoBase.
    /// </summary>
    [DataContract]
    public class PlaythroughSummaryDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// A list of game sessions that make up this single player playthrough.
        /// </summary>
        [DataMember]
        [XmlArrayItem(typeof(SingleplayerSessionDto))]
        [XmlArrayItem(typeof(MultiplayerSessionDto))]
        public List<GameSessionDto> GameSessions { get; set; }

        /// <summary>
        /// Gets the list of mission attempts that were made during this playthrough.
        /// </summary>
        [DataMember]
        public List<PlaythroughMissionAttemptStatDto> MissionAttemptStats { get; set; }

        /// <summary>
        /// Gets the list of cutscene viewed stats.
        /// </summary>
        [DataMember]
        public List<PlaythroughCutsceneViewStatDto> CutsceneViewStats { get; set; }

        /// <summary>
        /// Gets a list of telemetry events that were recorded during single player playthrough.
        /// </summary>
        [DataMember]
        [XmlArrayItem(typeof(PerformanceEventDto))]
        [XmlArrayItem(typeof(TelemetryEventDto))]
        [XmlArrayItem(typeof(CheckpointEventDto))]
        [XmlArrayItem(typeof(MissionEventDto))]
        [XmlArrayItem(typeof(WantedLevelEventDto))]
        [XmlArrayItem(typeof(RadioStationEventDto))]
        [XmlArrayItem(typeof(CutsceneEventDto))]
        [XmlArrayItem(typeof(VehicleEventDto))]
        [XmlArrayItem(typeof(DeathEventDto))]
        [XmlArrayItem(typeof(WeaponEventDto))]
        [XmlArrayItem(typeof(EmergencyServicesEventDto))]
        [XmlArrayItem(typeof(PositionalEventDto))]
        public List<TelemetryEventDto> TelemetryEvents { get; set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Every list starts empty and is never null, so callers and serialisers can add to or walk
        /// the lists without a null check.
        /// </summary>
        public PlaythroughSummaryDto()
        {
            // XmlSerializer needs each concrete session type named by XmlArrayItem; a new
            // GameSessionDto subclass must be added there or XML serialisation of the list will
            // fail.
            this.GameSessions = new List<GameSessionDto>();
            this.MissionAttemptStats = new List<PlaythroughMissionAttemptStatDto>();
            this.CutsceneViewStats = new List<PlaythroughCutsceneViewStatDto>();
            // The same rule holds for events: any new TelemetryEventDto subclass needs its own
            // XmlArrayItem entry on TelemetryEvents.
            this.TelemetryEvents = new List<TelemetryEventDto>();
        }

        #endregion
    } // PlaythroughSummaryDto
}
