/*
 * Positional telemetry event that adds a weapon name; death events extend it.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Xml.Serialization;

    [DataContract]
    public class WeaponEventDto : PositionalEventDto
    {
        [DataMember]
        public String WeaponName { get; set; }
    } // WeaponEventDto
}
