/*
 * Wanted level event that also records a vehicle name, inheriting position and wanted level from
 * its bases.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Xml.Serialization;

    [DataContract]
    public class EmergencyServicesEventDto : WantedLevelEventDto
    {
        [DataMember]
        public String VehicleName { get; set; }

    } // EmergencyServicesEventDto
}
