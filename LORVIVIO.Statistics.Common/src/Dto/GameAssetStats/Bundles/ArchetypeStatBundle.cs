using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// Base bundle of the stats of an archetype that a client sends to the server.
    /// </summary>
    [DataContract]
    [KnownType(typeof(StatedAnimArchetypeStatBundle))]
    [KnownType(typeof(DrawableArchetypeStatBundle))]
    [KnownType(typeof(FragmentArchetypeStatBundle))]
    [KnownType(typeof(InteriorArchetypeStatBundle))]
    public abstract class ArchetypeStatBundle : GameAssetStatBundleDtoBase
    {
        #region Properties
        /// <summary>
        /// Identifier of the archetype the stats are for.
        /// </summary>
        [DataMember]
        public String ArchetypeIdentifier { get; set; }

        [DataMember]
        public BoundingBox3f BoundingBox { get; set; }

        /// <summary>
        /// Export sizes of the texture dictionaries the archetype uses.
        /// </summary>
        [DataMember]
        public List<TxdExportStatDto> TxdExportSizes { get; set; }

        /// <summary>
        /// Polygon counts per collision type.
        /// </summary>
        [DataMember]
        public List<CollisionPolyStatDto> CollisionTypePolygonCounts { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Only derived types call this constructor.
        /// </summary>
        protected ArchetypeStatBundle()
        {
            this.CollisionTypePolygonCounts = new List<CollisionPolyStatDto>();
            this.TxdExportSizes = new List<TxdExportStatDto>();
        }
        #endregion // Constructor(s)
    } // ArchetypeStatBundle
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
