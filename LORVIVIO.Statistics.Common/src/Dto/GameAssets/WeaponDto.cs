using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a Weapon.
    /// </summary>
    [XmlSerialization.XmlRoot("Weapon")]
    [Serializable]
    [DataContract]
    public class WeaponDto : GameAssetDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the categories this weapon falls under.
        /// </summary>
        [DataMember]
        public String Category { get; set; }

        /// <summary>
        /// Gets or sets the friendly name for this weapon.
        /// </summary>
        [DataMember]
        public String FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the model name for this weapon. This is the name
        /// that the model has in core.
        /// </summary>
        [DataMember]
        public String ModelName { get; set; }

        /// <summary>
        /// Gets or sets the stat name for this weapon. This is the name
        /// that the stats have in core.
        /// </summary>
        [DataMember]
        public String StatName { get; set; }
        #endregion

    }
} 
