using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Stats of one lod of a drawable archetype.
    /// </summary>
    public class DrawableLodStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public DrawableLodStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The archetype stat the lod belongs to.
        /// </summary>
        public virtual SimpleMapArchetypeStat ArchetypeStat
        {
            get;
            set;
        }

        public virtual EnumReference<MapDrawableLODLevel> LodLevel
        {
            get;
            set;
        }

        public virtual float LodDistance
        {
            get;
            set;
        }

        public virtual uint PolygonCount
        {
            get;
            set;
        }
        #endregion // Properties
    } // DrawableLodStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
