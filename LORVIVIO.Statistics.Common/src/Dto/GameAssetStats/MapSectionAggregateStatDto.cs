/*
 * Data contract for one row of aggregated section stats, keyed by group, lod level and entity
 * type. It carries unsigned counts and costs, a per-collision-type polygon breakdown and a lod
 * distance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// Stats of a map section aggregated over one group of its entities (group, lod level,
    /// entity type).
    /// </summary>
    [DataContract]
    public class MapSectionAggregateStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public StatGroup Group { get; set; }

        [DataMember]
        public StatLodLevel LodLevel { get; set; }

        [DataMember]
        public StatEntityType EntityType { get; set; }

        [DataMember]
        public bool IncludesPropGroup { get; set; }

        [DataMember]
        public uint TotalCount { get; set; }

        [DataMember]
        public uint UniqueCount { get; set; }

        [DataMember]
        public uint DrawableCost { get; set; }

        [DataMember]
        public uint TXDCost { get; set; }

        [DataMember]
        public uint TXDCount { get; set; }

        [DataMember]
        public uint ShaderCount { get; set; }

        [DataMember]
        public uint TextureCount { get; set; }

        [DataMember]
        public uint PolygonCount { get; set; }

        [DataMember]
        public uint CollisionCount { get; set; }

        /// <summary>
        /// No constructor sets this list, so it stays null until a sender assigns it, and receivers
        /// must allow for that.
        /// </summary>
        [DataMember]
        public List<CollisionPolyStatDto> CollisionTypePolygonCounts { get; set; }

        [DataMember]
        public float LodDistance { get; set; }
        #endregion // Properties
    } // MapSectionAggregateStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
