/*
 * Wraps a list of MagDemoStatDto items so XmlSerializer writes them under a "MagDemoStats" root
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    #region MagDemo Stats
    
    [Serializable]
    [XmlRoot("MagDemoStats")]
    public class MagDemoStatDtos : IDtos<MagDemoStatDto>, IDto
    {
        #region Properties
        /// <summary>
        /// XmlElement on the list writes each item as a repeated "MagDemoStat" child of the root,
        /// with no element wrapping the list.
        /// </summary>
        [XmlElement("MagDemoStat")]
        public List<MagDemoStatDto> Items { get; set; }
        #endregion // Properties

        public MagDemoStatDtos()
        {
            Items = new List<MagDemoStatDto>();
        }
    }

    #endregion // MagDemo Stats

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Processed namespace
