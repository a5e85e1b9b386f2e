using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="RoomDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Rooms"),
    DataContract(Name = "Rooms"),
    Serializable]
    public class RoomDtos : IDtos<RoomDto>
    {
        #region Properties
        /// <summary>
        /// The rooms in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Room")]
        public List<RoomDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public RoomDtos()
        {
            this.Items = new List<RoomDto>();
        }
        #endregion // Constructor(s)
    } // RoomDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
