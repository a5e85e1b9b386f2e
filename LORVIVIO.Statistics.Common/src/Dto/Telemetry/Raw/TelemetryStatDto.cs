/*
 * Base record for raw telemetry stats, holding when the stat was recorded and which
 * TelemetryMetric it belongs to, both as DataMembers.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    [DataContract]
    public class TelemetryStatDto : EntityDtoBase
    {
        #region Properties
        /// <summary>
        /// The timestamp this stat was recorded at.
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public TelemetryMetric Metric { get; set; }
        #endregion
    } // TelemetryStatDto
}
