using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// A DTO object used to transport weapon stat bundle data from the statistics server.
    /// </summary>
    [Serializable]
    [XmlSerialization.XmlRoot("WeaponStatBundle")]
    [DataContract]
    public class WeaponStatBundleDto : GameAssetStatBundleDtoBase
    {
        /// <summary>
        /// Gets or sets the amount of polygons this entity has.
        /// </summary>
        [DataMember]
        public Int32 PolyCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of collision objects this entity has.
        /// </summary>
        [DataMember]
        public Int32 CollisionCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of bones this entity has.
        /// </summary>
        [DataMember]
        public Int32 BoneCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of grip attach locations this entity has.
        /// </summary>
        [DataMember]
        public Int32 GripCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of magazine attach locations this entity has.
        /// </summary>
        [DataMember]
        public Int32 MagazineCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of attach locations this entity has.
        /// </summary>
        [DataMember]
        public Int32 AttachmentCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of polygons that the lod has
        /// </summary>
        [DataMember]
        public Int32 LodPolyCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this weapon has a lod model
        /// </summary>
        [DataMember]
        public bool HasLod { get; set; }

        /// <summary>
        /// Gets or sets the platform stat list associated with the entity this stat item
        /// represents.
        /// </summary>
        [DataMember]
        [XmlSerialization.XmlArrayItem("WeaponPlatformStat")]
        [XmlSerialization.XmlArray("WeaponPlatformStats")]
        public List<WeaponPlatformStatBundleDto> WeaponPlatformStats { get; set; }
    }
}
