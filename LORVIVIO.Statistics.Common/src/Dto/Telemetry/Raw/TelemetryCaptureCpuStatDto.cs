using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A stat that stores a cpu performance metric broken down by x,y,z coordinates.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureCpuStatDto : TelemetryCaptureStatDto
    {
        #region Properties
        /// <summary>
        /// The set and metric are hashes; min, max, avg and std are float summaries of one CPU
        /// metric at this location.
        /// </summary>
        [JsonValueProperty("set")]
        [DataMember]
        public uint SetHash { get; set; }

        [JsonValueProperty("name")]
        [DataMember]
        public uint MetricHash { get; set; }

        [JsonValueProperty("min")]
        [DataMember]
        public float Minimum { get; set; }

        [JsonValueProperty("max")]
        [DataMember]
        public float Maximum { get; set; }

        [JsonValueProperty("avg")]
        [DataMember]
        public float Average { get; set; }

        [JsonValueProperty("std")]
        [DataMember]
        public float StandardDeviation { get; set; }

        /// <summary>
        /// The index for this cpu stat in the title for x,y,z coordinate.
        /// </summary>
        [JsonValueProperty("idx")]
        public uint StatIndex { get; set; }
        #endregion // Properties
    } // TelemetryCaptureCpuStatDto
}
