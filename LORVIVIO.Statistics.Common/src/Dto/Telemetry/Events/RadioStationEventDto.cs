/*
 * Telemetry event that records the name of the radio station involved, as a serialized data
 * member.
 */
namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class RadioStationEventDto : TelemetryEventDto
    {
        [DataMember]
        public string RadioStationName { get; set; }

    } // RadioStationEventDto
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Events namespace
