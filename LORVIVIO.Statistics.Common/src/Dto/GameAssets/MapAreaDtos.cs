using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="MapAreaDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("MapAreas"),
    DataContract(Name = "MapAreas"),
    Serializable]
    public class MapAreaDtos : IDtos<MapAreaDto>
    {
        #region Properties
        /// <summary>
        /// The map areas in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("MapArea")]
        public List<MapAreaDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public MapAreaDtos()
        {
            this.Items = new List<MapAreaDto>();
        }
        #endregion // Constructor(s)
    } // MapAreaDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
