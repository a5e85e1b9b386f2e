using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A stat that stores a gpu performance metric broken down by x,y,z coordinates.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureGpuStatDto : TelemetryCaptureStatDto
    {
        #region Properties
        /// <summary>
        /// A GPU time per draw list, read from JSON keys "name" and "time".
        /// </summary>
        [JsonValueProperty("name")]
        [DataMember]
        public uint DrawListHash { get; set; }

        [JsonValueProperty("time")]
        [DataMember]
        public float Time { get; set; }

        /// <summary>
        /// The index for this gpu stat in the titles for x,y,z coordinate.
        /// </summary>
        [JsonValueProperty("idx")]
        public uint StatIndex { get; set; }
        #endregion // Properties
    } // TelemetryCaptureGpuStatDto
}
