using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// An abstract class that acts as a base class for all DTO objects that represent
    /// a game asset stat.
    /// </summary>
    public abstract class GameAssetStatDtoBase : EntityDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the bugstar asset build for this game assets stat item.
        /// </summary>
        [XmlSerialization.XmlElement("BuildId")]
        public Nullable<Int64> BuildId { get; set; }

        /// <summary>
        /// Gets or sets the amount of polygons this entity has.
        /// </summary>
        [XmlSerialization.XmlElement("PolyCount")]
        public Nullable<Int32> PolyCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of collision objects this entity has.
        /// </summary>
        [XmlSerialization.XmlElement("CollisionCount")]
        public Nullable<Int32> CollisionCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of bones this entity has.
        /// </summary>
        [XmlSerialization.XmlElement("BoneCount")]
        public Nullable<Int32> BoneCount { get; set; }

        #endregion
    }
}
