/*
 * Positional telemetry event that adds the name of the vehicle involved as a data member.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Xml.Serialization;

    [DataContract]
    public class VehicleEventDto : PositionalEventDto
    {
        [DataMember]
        public String VehicleName { get; set; }
    } // VehicleEventDto
}
