/*
 * Wraps ProcessedStatResolutionDto items for XmlSerializer under a "ProcessedStatResolutions"
 * root, with each item written as a repeated "ProcessedStatResolution" element.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry
{
    #region ProcessedStatResolutions

    [Serializable]
    [XmlRoot("ProcessedStatResolutions")]
    public class ProcessedStatResolutionDtos : IDtos<ProcessedStatResolutionDto>, IDto
    {
        [XmlElement("ProcessedStatResolution")]
        public List<ProcessedStatResolutionDto> Items { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before it
        /// fills Items.
        /// </summary>
        public ProcessedStatResolutionDtos()
        {
            Items = new List<ProcessedStatResolutionDto>();
        }
    }

    #endregion // ProcessedStatResolutions
} // LORVIVIO.Statistics.Common.Dto.Telemetry
