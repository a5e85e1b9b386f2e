/*
 * Wraps ProcessedDrawListStatDto items for XmlSerializer under a "DrawListTelemetryStats" root,
 * with each item written as a repeated "DrawListTelemetryStat" element.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    #region DrawListTelemetryStat

    [Serializable]
    [XmlRoot("DrawListTelemetryStats")]
    public class ProcessedDrawListStatDtos : IDtos<ProcessedDrawListStatDto>, IDto
    {
        [XmlElement("DrawListTelemetryStat")]
        public List<ProcessedDrawListStatDto> Items { get; set; }

        public ProcessedDrawListStatDtos()
        {
            // Starting empty rather than null lets callers add items at once, and a root with no
            // item elements reads back as an empty list.
            Items = new List<ProcessedDrawListStatDto>();
        }
    }

    #endregion // DrawListTelemetryStat
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
