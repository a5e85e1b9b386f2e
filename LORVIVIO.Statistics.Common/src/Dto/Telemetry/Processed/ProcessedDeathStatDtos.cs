/*
 * Wraps ProcessedDeathStatDto items for two serializers: XmlSerializer uses a
 * "DeathTelemetryStats" root, and DataContractSerializer writes only the Items list, because it is
 * the only member marked DataMember.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    #region DeathTelemetryStat

    [Serializable]
    [DataContract]
    [XmlRoot("DeathTelemetryStats")]
    public class ProcessedDeathStatDtos : IDtos<ProcessedDeathStatDto>, IDto
    {
        [XmlElement("DeathTelemetryStat")]
        [DataMember]
        public List<ProcessedDeathStatDto> Items { get; set; }

        public ProcessedDeathStatDtos()
        {
            // DataContractSerializer does not run this constructor, so only code construction and
            // XmlSerializer are sure to start with an empty, non-null list.
            Items = new List<ProcessedDeathStatDto>();
        }
    }

    #endregion // DeathTelemetryStat
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
