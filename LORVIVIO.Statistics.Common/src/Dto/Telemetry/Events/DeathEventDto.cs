/*
 * Weapon event, and so also positional, that adds the killer and victim names as serialized data
 * members.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Xml.Serialization;

    [DataContract]
    public class DeathEventDto : WeaponEventDto
    {
        [DataMember]
        public string KillerName { get; set; }

        [DataMember]
        public string VictimName { get; set; }

    } // DeathEventDto
}
