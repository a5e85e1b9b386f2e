/*
 * Collects PlatformDto items under a Platforms XML root element, with each item written as a
 * Platform element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    [Serializable]
    [XmlRoot("Platforms")]
    public class PlatformDtos :
        IDtos<PlatformDto>,
        IDto
    {
        #region Properties
        [XmlElement("Platform")]
        public List<PlatformDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public PlatformDtos()
        {
            // XmlSerializer runs this constructor, so a document with no Platform elements gives
            // an empty list rather than null.
            this.Items = new List<PlatformDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.Enums namespace
