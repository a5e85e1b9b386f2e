/*
 * Wraps DrawListDto items for XmlSerializer under a DrawLists root element, writing each item as a
 * DrawList element directly beneath it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry
{
    [Serializable]
    [XmlRoot("DrawLists")]
    public class DrawListDtos :
        IDtos<DrawListDto>,
        IDto
    {
        #region Properties
        [XmlElement("DrawList")]
        public List<DrawListDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public DrawListDtos()
        {
            // Starts empty so callers can append items straight away.
            this.Items = new List<DrawListDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry namespace
