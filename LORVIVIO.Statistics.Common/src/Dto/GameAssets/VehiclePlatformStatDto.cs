using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{

    /// <summary>
    /// A DTO object that represents a VehiclePlatformStat.
    /// </summary>
    [XmlSerialization.XmlRoot("VehiclePlatformStat")]
    [Serializable]
    public class VehiclePlatformStatDto : GameAssetPlatformStatDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the stat id for the vehicle stat that this asset platform stat
        /// belongs to.
        /// </summary>
        [XmlSerialization.XmlElement("VehicleStatId")]
        public Nullable<Int64> VehicleStatId { get; set; }

        /// <summary>
        /// Gets or sets the amount of high res physical memory in KB this entity requires.
        /// </summary>
        [XmlSerialization.XmlElement("HiPhysicalSize")]
        public Nullable<Int32> HiPhysicalSize { get; set; }

        /// <summary>
        /// Gets or sets the amount of high res virtual memory in KB this entity requires.
        /// </summary>
        [XmlSerialization.XmlElement("HiVirtualSize")]
        public Nullable<Int32> HiVirtualSize { get; set; }

        #endregion
    }

}
