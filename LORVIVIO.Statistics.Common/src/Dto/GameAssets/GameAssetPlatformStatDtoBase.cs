using System;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// An abstract class that acts as a base class for all DTO objects that represent
    /// a game asset platform stat.
    /// </summary>
    public abstract class GameAssetPlatformStatDtoBase : EntityDtoBase
    {
        /// <summary>
        /// The string that represents the platform this stat represents.
        /// </summary>
        [System.Xml.Serialization.XmlElement("PlatformIdentifier")]
        public String PlatformIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the amount of physical memory in KB this entity requires.
        /// </summary>
        [System.Xml.Serialization.XmlElement("PhysicalSize")]
        public Nullable<Int32> PhysicalSize { get; set; }

        /// <summary>
        /// Gets or sets the amount of virtual memory in KB this entity requires.
        /// </summary>
        [System.Xml.Serialization.XmlElement("VirtualSize")]
        public Nullable<Int32> VirtualSize { get; set; }
    }
}
