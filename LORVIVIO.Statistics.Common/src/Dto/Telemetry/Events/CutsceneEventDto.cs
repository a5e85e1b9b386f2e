/*
 * Telemetry event that adds the name of the cutscene it refers to, as a serialized data member.
 */
namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class CutsceneEventDto : TelemetryEventDto
    {
        [DataMember]
        public string CutsceneName { get; set; }

    } // CutsceneEventDto
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Events namespace
