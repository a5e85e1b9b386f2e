using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="MapSectionDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("MapSections"),
    DataContract(Name = "MapSections"),
    Serializable]
    public class MapSectionDtos : IDtos<MapSectionDto>
    {
        #region Properties
        /// <summary>
        /// The map sections in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("MapSection")]
        public List<MapSectionDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public MapSectionDtos()
        {
            this.Items = new List<MapSectionDto>();
        }
        #endregion // Constructor(s)
    } // MapSectionDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
