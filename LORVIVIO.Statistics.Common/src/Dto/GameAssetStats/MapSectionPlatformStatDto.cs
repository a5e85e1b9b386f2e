using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a map section's stats for a single platform
    /// </summary>
    [DataContract]
    public class MapSectionPlatformStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Platform
        /// </summary>
        [DataMember]
        public PlatformDto Platform { get; set; }

        /// <summary>
        /// List of filetype stats for this platform
        /// </summary>
        [DataMember]
        public List<MapSectionMemoryStatDto> FileTypeSizes { get; set; }
        #endregion
    } // MapSectionPlatformStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
