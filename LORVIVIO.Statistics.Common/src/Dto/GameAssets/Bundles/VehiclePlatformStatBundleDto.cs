using System;
using XmlSerialization = System.Xml.Serialization;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// A DTO object used to transport vehicle platform stat bundle data from the statistics server.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlSerialization.XmlRoot("VehiclePlatformStatBundle")]
    public class VehiclePlatformStatBundleDto : GameAssetPlatformStatBundleDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the amount of high-res physical memory this entity requires.
        /// </summary>
        [DataMember]
        public UInt32 HiPhysicalSize { get; set; }

        /// <summary>
        /// Gets or sets the amount of high-res virtual memory this entity requires.
        /// </summary>
        [DataMember]
        public UInt32 HiVirtualSize { get; set; }

        #endregion    
    }
} 
