using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="CharacterDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Characters"),
    DataContract(Name = "Characters"),
    Serializable]
    public class CharacterDtos : IDtos<CharacterDto>
    {
        #region Properties
        /// <summary>
        /// The characters in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Character")]
        public List<CharacterDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public CharacterDtos()
        {
            this.Items = new List<CharacterDto>();
        }
        #endregion // Constructor(s)
    } // CharacterDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
