using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="LevelDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Levels"),
    DataContract(Name = "Levels"),
    Serializable]
    public class LevelDtos : IDtos<LevelDto>
    {
        #region Properties
        /// <summary>
        /// The levels in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Level")]
        public List<LevelDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public LevelDtos()
        {
            this.Items = new List<LevelDto>();
        }
        #endregion // Constructor(s)
    } // LevelDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
