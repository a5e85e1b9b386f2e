/*
 * Positional telemetry event that adds the wanted level reached, as an unsigned serialized value.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Xml.Serialization;

    [DataContract]
    public class WantedLevelEventDto : PositionalEventDto
    {
        [DataMember]
        public UInt32 WantedLevel { get; set; }

    } // WantedLevelEventDto
}
