/*
 * Wraps a list of BuildConfigDto items so XmlSerializer writes them under a BuildConfigs root
 * element, with one BuildConfig element per item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    [Serializable]
    [XmlRoot("BuildConfigs")]
    public class BuildConfigDtos :
        IDtos<BuildConfigDto>,
        IDto
    {
        #region Properties
        [XmlElement("BuildConfig")]
        public List<BuildConfigDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public BuildConfigDtos()
        {
            // Starts empty so callers can add items without first checking for null.
            this.Items = new List<BuildConfigDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.Enums namespace
