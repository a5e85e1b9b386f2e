/*
 * Adds the crate contents and the number of enemies killed to the fields shared through
 * AmbientMissionBase.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode
{
    /// <summary>
    /// CrateDrop telemetry data.
    /// </summary>
    [DataContract]
    public class CrateDropMission : AmbientMissionBase
    {
        /// <summary>
        /// Both item hashes are kept as raw uint values, and no name lookup happens here.
        /// </summary>
        [DataMember]
        [JsonValueProperty("w")]
        public uint WeaponHash { get; set; }

        [DataMember]
        [JsonValueProperty("o")]
        public uint OtherItemHash { get; set; }

        [DataMember]
        [JsonValueProperty("e")]
        public uint EnemiesKilled { get; set; }
    } // CrateDropMission
}
