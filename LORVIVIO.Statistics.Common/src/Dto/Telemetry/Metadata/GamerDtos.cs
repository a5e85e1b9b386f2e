/*
 * Wraps GamerDto items for XmlSerializer under a Gamers root element, with one Gamer element per
 * item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata
{
    [Serializable]
    [XmlRoot("Gamers")]
    public class GamerDtos :
        IDtos<GamerDto>,
        IDto
    {
        #region Properties
        /// <summary>
        /// Without this attribute, XmlSerializer would nest the items inside an extra Items
        /// element.
        /// </summary>
        [XmlElement("Gamer")]
        public List<GamerDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public GamerDtos()
        {
            this.Items = new List<GamerDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata
