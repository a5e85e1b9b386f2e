/*
 * Holds GameTypeDto items for XML serialization as a GameTypes root element with one GameType
 * child element per item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    [Serializable]
    [XmlRoot("GameTypes")]
    public class GameTypeDtos :
        IDtos<GameTypeDto>, 
        IDto
    {
        #region Properties
        /// <summary>
        /// XmlElement on the list removes the wrapper element, so each item sits directly under the
        /// root.
        /// </summary>
        [XmlElement("GameType")]
        public List<GameTypeDto> Items
        {
            get;
            set;
        }
        #endregion // Properties
        
        #region Constructor(s)
        public GameTypeDtos()
        {
            this.Items = new List<GameTypeDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.Enums namespace
