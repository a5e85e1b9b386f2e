using System.Collections.Generic;
using GeoAPI.Geometries;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Base class for the stats of an archetype in a build.
    /// </summary>
    public abstract class ArchetypeStat : GameAssetStatBase
    {
        #region Constructor(s)
        /// <summary>
        /// Protected default constructor
        /// </summary>
        protected ArchetypeStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The archetype the stats are for.
        /// </summary>
        public virtual Archetype Archetype
        {
            get;
            set;
        }

        /// <summary>
        /// The map section stat that holds the archetype.
        /// </summary>
        public virtual MapSectionStat MapSectionStat
        {
            get;
            set;
        }

        public virtual IPoint BoundingBoxMin
        {
            get;
            set;
        }

        public virtual IPoint BoundingBoxMax
        {
            get;
            set;
        }

        /// <summary>
        /// Polygon counts per collision type.
        /// </summary>
        public virtual IList<CollisionPolyStat<ArchetypeStat>> CollisionTypePolygonCounts
        {
            get;
            set;
        }

        /// <summary>
        /// Export sizes of the texture dictionaries the archetype uses.
        /// </summary>
        public virtual IList<TxdExportSizeStat<ArchetypeStat>> TxdExportSizes
        {
            get;
            set;
        }
        #endregion // Properties
    } // ArchetypeStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
