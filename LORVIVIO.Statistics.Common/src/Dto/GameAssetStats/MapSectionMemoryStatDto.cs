using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that is returned by the memory model based stats
    /// </summary>
    [DataContract]
    public class MapSectionMemoryStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Filetype
        /// </summary>
        [DataMember]
        public FileTypeDto FileType { get; set; }

        /// <summary>
        /// Memory stat for this file type
        /// </summary>
        [DataMember]
        public MemoryStatDto MemorySat { get; set; }
        #endregion
    } // MapSectionMemoryStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
