using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="EntityDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Entities"),
    DataContract(Name = "Entities"),
    Serializable]
    public class EntityDtos : IDtos<EntityDto>
    {
        #region Properties
        /// <summary>
        /// The entities in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Entity")]
        public List<EntityDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public EntityDtos()
        {
            this.Items = new List<EntityDto>();
        }
        #endregion // Constructor(s)
    } // EntityDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
