using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A stat that stores a draw list performance metric broken down by x,y,z coordinates.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureDrawListStatDto : TelemetryCaptureStatDto
    {
        #region Properties
        /// <summary>
        /// Here the min, max and average are ints and only the standard deviation is a float; an
        /// average that is not a whole number cannot be held.
        /// </summary>
        [JsonValueProperty("name")]
        [DataMember]
        public uint DrawListHash { get; set; }

        [JsonValueProperty("min")]
        [DataMember]
        public int Minimum { get; set; }

        [JsonValueProperty("max")]
        [DataMember]
        public int Maximum { get; set; }

        [JsonValueProperty("avg")]
        [DataMember]
        public int Average { get; set; }

        [JsonValueProperty("std")]
        [DataMember]
        public float StandardDeviation { get; set; }

        /// <summary>
        /// The index for this draw list stat in the titles x,y,z coordinates.
        /// </summary>
        [JsonValueProperty("idx")]
        public uint StatIndex { get; set; }
        #endregion // Properties
    } // TelemetryCaptureDrawListStatDto
}
