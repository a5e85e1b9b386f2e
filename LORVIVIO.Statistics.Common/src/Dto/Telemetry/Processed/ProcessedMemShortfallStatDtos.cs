/*
 * Wraps ProcessedMemShortfallStatDto items for XmlSerializer; with no XmlRoot, the root element
 * takes the class name "ProcessedMemShortfallStatDtos", and each item is a repeated
 * "ProcessedMemShortfallStatDto" element.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    #region ProcessedMemShortfallStats
    
    public class ProcessedMemShortfallStatDtos : IDtos<ProcessedMemShortfallStatDto>, IDto
    {
        #region Properties
        [XmlElement("ProcessedMemShortfallStatDto")]
        public List<ProcessedMemShortfallStatDto> Items { get; set; }
        #endregion // Properties

        public ProcessedMemShortfallStatDtos()
        {
            // Starting empty rather than null lets callers add items at once.
            Items = new List<ProcessedMemShortfallStatDto>();
        }
    }

    #endregion // ProcessedMemShortfallStats
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Processed namespace
