using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A stat that stores a frame rate performance metric broken down by x,y,z coordinates.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureFpsStatDto : TelemetryCaptureStatDto
    {
        #region Properties
        /// <summary>
        /// Frame rate summary for one location; there is no name hash, because one capture location
        /// has only one frame rate series.
        /// </summary>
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
        #endregion // Properties
    } // TelemetryCaptureFpsStatDto
}
