/*
 * Telemetry event that adds a serialized 3D location; several other event types derive from it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using LORVIVIO.Base.Math;

    [DataContract]
    public class PositionalEventDto : TelemetryEventDto
    {
        [DataMember]
        public Vector3f Location { get; set; }
    }
}
