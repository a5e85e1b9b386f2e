/*
 * Wraps ProcessedStatDto items for XmlSerializer under a "ProcessedStats" root, with each item
 * written as a repeated "ProcessedStat" element and no element wrapping the list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    #region ProcessedStat

    [Serializable]
    [XmlRoot("ProcessedStats")]
    public class ProcessedStatDtos : IDtos<ProcessedStatDto>, IDto
    {
        [XmlElement("ProcessedStat")]
        public List<ProcessedStatDto> Items { get; set; }

        public ProcessedStatDtos()
        {
            // A root with no item elements reads back as this empty list.
            Items = new List<ProcessedStatDto>();
        }
    }
    #endregion // ProcessedStat

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
