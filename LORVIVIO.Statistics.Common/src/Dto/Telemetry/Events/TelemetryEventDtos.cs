/*
 * Carries a mixed list of telemetry events as a data contract and declares every concrete event
 * type that may appear in Items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    /// <summary>
    /// Each KnownType entry lets DataContractSerializer write and read that type wherever a
    /// TelemetryEventDto is declared. An item of an unlisted derived type makes serialization
    /// throw, so any new event type must be added here.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CheckpointEventDto))]
    [KnownType(typeof(MissionEventDto))]
    [KnownType(typeof(PositionalEventDto))]
    [KnownType(typeof(WeaponEventDto))]
    [KnownType(typeof(DeathEventDto))]
    [KnownType(typeof(VehicleEventDto))]
    [KnownType(typeof(WantedLevelEventDto))]
    [KnownType(typeof(EmergencyServicesEventDto))]
    [KnownType(typeof(CutsceneEventDto))]
    [KnownType(typeof(RadioStationEventDto))]
    public class TelemetryEventDtos :
        IDtos<TelemetryEventDto>,
        IDto
    {
        #region Properties
        [DataMember]
        public List<TelemetryEventDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public TelemetryEventDtos()
        {
            this.Items = new List<TelemetryEventDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Events namespace
