using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO base class for the stats of an archetype that a map section holds.
    /// </summary>
    [DataContract]
    public abstract class MapArchetypeStatDto : ArchetypeStatDto
    {
        #region Properties
        /// <summary>
        /// Bounds of the archetype.
        /// </summary>
        [DataMember]
        [LORVIVIO.Model.Common.StreamableStat(LORVIVIO.Model.Common.Map.StreamableMapArchetypeStat.BoundingBoxString)]
        public LORVIVIO.Base.Math.BoundingBox3f BoundingBox { get; set; }

        /// <summary>
        /// Shaders the archetype uses, with their textures.
        /// </summary>
        [DataMember]
        [LORVIVIO.Model.Common.StreamableStat(LORVIVIO.Model.Common.Map.StreamableMapArchetypeStat.ShadersString)]
        public System.Collections.Generic.List<ShaderStatDto> Shaders { get; set; }

        /// <summary>
        /// Sizes of the texture dictionaries the archetype exports.
        /// </summary>
        [DataMember]
        [LORVIVIO.Model.Common.StreamableStat(LORVIVIO.Model.Common.Map.StreamableMapArchetypeStat.TxdExportSizesString)]
        public System.Collections.Generic.List<Bundles.TxdExportStatDto> TxdExportSizes { get; set; }

        /// <summary>
        /// Collision polygon counts per collision type.
        /// </summary>
        [DataMember]
        [LORVIVIO.Model.Common.StreamableStat(LORVIVIO.Model.Common.Map.StreamableMapArchetypeStat.CollisionTypePolygonCountsString)]
        public System.Collections.Generic.List<Bundles.CollisionPolyStatDto> CollisionTypePolygonCounts { get; set; }
        #endregion // Properties
    } // MapArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
