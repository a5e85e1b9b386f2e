using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Model.Common;


namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    using LORVIVIO.Model.Common.Map;
    using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

    /// <summary>
    /// DTO object that is returned by the MapSection bundle stats
    /// </summary>
    [DataContract]
    public class MapSectionStatBundleDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Whether we export archetypes for this map
        /// </summary>
        [DataMember]
        public Boolean ExportArchetypes { get; set; }

        /// <summary>
        /// Whether we export entities for this map
        /// </summary>
        [DataMember]
        public Boolean ExportEntities { get; set; }

        /// <summary>
        /// Count of collision triangles in this map section.
        /// </summary>
        [DataMember]
        public UInt32 CollisionPolygonCount { get; set; }

        /// <summary>
        /// Count of collision per type within this map section.
        /// </summary>
        [DataMember]
        public List<CollisionPolyStatDto> CollisionTypePolygonCounts { get; set; }

        /// <summary>
        /// User name string.
        /// </summary>
        [DataMember]
        public String LastExportUser { get; set; }

        /// <summary>
        /// Date/time of the last export
        /// </summary>
        [DataMember]
        public DateTime LastExportTime { get; set; }

        /// <summary>
        /// Source DCC Filename string.
        /// </summary>
        [DataMember]
        public String DCCSourceFilename { get; set; }

        /// <summary>
        /// Export zip file path string.
        /// </summary>
        [DataMember]
        public String ExportZipFilepath { get; set; }

        /// <summary>
        /// List of platform stats
        /// </summary>
        [DataMember]
        public List<MapSectionPlatformStatDto> PlatformStats { get; set; }

        /// <summary>
        /// List of attribute names used by this map
        /// </summary>
        [DataMember]
        public List<MapSectionAttributeStatDto> Attributes { get; set; }

        /// <summary>
        /// List of various aggregated stats
        /// </summary>
        [DataMember]
        public List<MapSectionAggregateStatDto> AggregatedStats { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public MapSectionStatBundleDto()
            : base()
        {
            // CollisionTypePolygonCounts, PlatformStats and Attributes start empty, but
            // AggregatedStats is still left null here.
            this.CollisionTypePolygonCounts = new List<CollisionPolyStatDto>();
            // The number fields are plain values, so a missing value reads as 0, false or
            // DateTime.MinValue rather than null.
            this.PlatformStats = new List<MapSectionPlatformStatDto>();
            // Attributes holds the entries that MapSectionStatDto carries as ContainerAttributes.
            this.Attributes = new List<MapSectionAttributeStatDto>();
        }
        #endregion // Constructor(s)
    } // MapSectionStatBundleDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
