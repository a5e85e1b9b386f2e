using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A stat that stores a memory performance metric broken down by x,y,z coordinates.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureMemoryStatDto : TelemetryCaptureStatDto
    {
        #region Properties
        /// <summary>
        /// Four count summaries per memory bucket, for game and resource memory, virtual and
        /// physical.
        /// </summary>
        [JsonValueProperty("name")]
        [DataMember]
        public uint MemoryBucketNameHash { get; set; }

        /// <summary>
        /// Each nested stat is null if its JSON key is missing; nothing here creates it, so check
        /// before reading.
        /// </summary>
        [JsonValueProperty("gameVirt")]
        [DataMember]
        public TelemetryCaptureCountStatDto GameVirtual { get; set; }

        [JsonValueProperty("gamePhys")]
        [DataMember]
        public TelemetryCaptureCountStatDto GamePhysical { get; set; }

        [JsonValueProperty("resVirt")]
        [DataMember]
        public TelemetryCaptureCountStatDto ResourceVirtual { get; set; }

        [JsonValueProperty("resPhys")]
        [DataMember]
        public TelemetryCaptureCountStatDto ResourcePhysical { get; set; }

        /// <summary>
        /// The index for this memory stat in the titles for x,y,z coordinate.
        /// </summary>
        [JsonValueProperty("idx")]
        public uint StatIndex { get; set; }
        #endregion // Properties
    } // TelemetryCaptureMemoryStatDto
}
