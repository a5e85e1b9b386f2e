using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="WeaponDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Weapons"),
    DataContract(Name = "Weapons"),
    Serializable]
    public class WeaponDtos : IDtos<WeaponDto>
    {
        #region Properties
        /// <summary>
        /// The weapons in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Weapon")]
        public List<WeaponDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public WeaponDtos()
        {
            this.Items = new List<WeaponDto>();
        }
        #endregion // Constructor(s)
    } // WeaponDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
