/*
 * Telemetry event with no fields of its own beyond the base event's members.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using LORVIVIO.Base.Math;
    using System.Xml.Serialization;

    [DataContract]
    public class MissionEventDto : TelemetryEventDto
    {
    } // MissionEventDto
}
