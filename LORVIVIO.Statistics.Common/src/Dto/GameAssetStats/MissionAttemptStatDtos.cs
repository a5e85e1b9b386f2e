/*
 * Wraps MissionAttemptStatDto items for XmlSerializer as a MissionAttemptStats root element. Each
 * item becomes one MissionAttemptStat element, with no extra list wrapper element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    [Serializable]
    [XmlRoot("MissionAttemptStats")]
    public class MissionAttemptStatDtos : 
        IDtos<MissionAttemptStatDto>, 
        IDto
    {
        #region Properties
        [XmlElement("MissionAttemptStat")]
        public List<MissionAttemptStatDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public MissionAttemptStatDtos()
        {
            // Empty at construction, so deserializing a root element with no children gives an
            // empty list.
            this.Items = new List<MissionAttemptStatDto>();
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats namespace
