/*
 * Wraps ProcessedFpsStatDto items under the name "FpsTelemetryStats" for both XmlSerializer and
 * DataContractSerializer, so both formats use that root name instead of the class name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    #region FpsTelemetryStats

    [Serializable]
    [XmlRoot("FpsTelemetryStats")]
    [DataContract(Name = "FpsTelemetryStats")]
    public class ProcessedFpsStatDtos : IDtos<ProcessedFpsStatDto>, IDto
    {
        /// <summary>
        /// XmlSerializer writes each item as a repeated "FpsTelemetryStat" element, and DataMember
        /// places the whole list in the data contract.
        /// </summary>
        [XmlElement("FpsTelemetryStat")]
        [DataMember]
        public List<ProcessedFpsStatDto> Items { get; set; }

        public ProcessedFpsStatDtos()
        {
            Items = new List<ProcessedFpsStatDto>();
        }
    }

    #endregion // FpsTelemetryStats
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
