namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Events
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Under a DataContract only members marked DataMember are serialized, so Checkpoint and
    /// PreviousCheckpoint are marked DataMember to be carried by this contract.
    /// </summary>
    [DataContract]
    public class CheckpointEventDto : TelemetryEventDto
    {
        [DataMember]
        public UInt32 Checkpoint { get; set; }

        [DataMember]
        public UInt32 PreviousCheckpoint { get; set; }
    } // CheckpointEventDto
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Events namespace
