/*
 * Adds a flag for the player's role and a count of services to the fields shared through
 * AmbientMissionBase.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode
{
    /// <summary>
    /// Prostitute telemetry data.
    /// </summary>
    [DataContract]
    public class ProstituteMission : AmbientMissionBase
    {
        [DataMember]
        [JsonValueProperty("p")]
        public bool PlayerWasProstitute { get; set; }

        /// <summary>
        /// Left at its default of zero if it is never set.
        /// </summary>
        [DataMember]
        [JsonValueProperty("n")]
        public uint NumberOfServices { get; set; }
    } // ProstituteMission
}
