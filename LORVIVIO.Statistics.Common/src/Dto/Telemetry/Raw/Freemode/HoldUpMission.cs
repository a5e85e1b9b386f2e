/*
 * Adds a count of shopkeepers killed to the fields shared through AmbientMissionBase.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode
{
    /// <summary>
    /// HoldUp telemetry data.
    /// </summary>
    [DataContract]
    public class HoldUpMission : AmbientMissionBase
    {
        /// <summary>
        /// Unsigned count that stays at zero unless it is set.
        /// </summary>
        [DataMember]
        [JsonValueProperty("s")]
        public uint ShopkeepersKilled { get; set; }
    } // HoldUpMission
}
