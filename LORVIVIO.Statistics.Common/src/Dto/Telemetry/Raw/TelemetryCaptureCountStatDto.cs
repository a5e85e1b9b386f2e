using LORVIVIO.Statistics.Common.Attributes;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Generic stat Dto used in other dtos that stores count related stats.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureCountStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Gets or sets the min count recorded by this stat.
        /// </summary>
        [JsonValueProperty("min")]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Gets or sets the max count recorded by this stat.
        /// </summary>
        [JsonValueProperty("max")]
        [DataMember]
        public int Max { get; set; }

        /// <summary>
        /// Gets or sets the average count recorded by this stat.
        /// </summary>
        [JsonValueProperty("avg")]
        [DataMember]
        public int Average { get; set; }

        /// <summary>
        /// Gets or sets the standard deviation of the count recorded by this stat.
        /// </summary>
        [JsonValueProperty("std")]
        [DataMember]
        public float StandardDeviation { get; set; }
        #endregion
    } // TelemetryCaptureCountStatDto
}
