/*
 * Carries totals for one slice of a map section's entities, tagged with the Group, LodLevel and
 * EntityType enum references and the IncludesPropGroup flag, and tied to its MapSectionStat.
 */
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Stats of a map section aggregated over one group of its entities.
    /// </summary>
    public class MapSectionAggregateStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public MapSectionAggregateStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The map section stat the aggregate belongs to.
        /// </summary>
        public virtual MapSectionStat MapSectionStat
        {
            get;
            set;
        }

        /// <summary>
        /// Group, LodLevel and EntityType are EnumReference wrappers, so each refers to a row of an
        /// enum table rather than holding the enum value itself.
        /// </summary>
        public virtual EnumReference<StatGroup> Group
        {
            get;
            set;
        }

        public virtual EnumReference<StatLodLevel> LodLevel
        {
            get;
            set;
        }

        public virtual EnumReference<StatEntityType> EntityType
        {
            get;
            set;
        }

        public virtual bool IncludesPropGroup
        {
            get;
            set;
        }

        /// <summary>
        /// All counts and costs here are uint, so a negative value cannot be stored and a signed
        /// source must be converted first.
        /// </summary>
        public virtual uint TotalCount
        {
            get;
            set;
        }

        public virtual uint UniqueCount
        {
            get;
            set;
        }

        public virtual uint DrawableCost
        {
            get;
            set;
        }

        public virtual uint TXDCost
        {
            get;
            set;
        }

        public virtual uint TXDCount
        {
            get;
            set;
        }

        public virtual uint ShaderCount
        {
            get;
            set;
        }

        public virtual uint TextureCount
        {
            get;
            set;
        }

        /// <summary>
        /// Polygon counts per collision type.
        /// </summary>
        public virtual System.Collections.Generic.IList<CollisionPolyStat<MapSectionAggregateStat>> CollisionTypePolygonCounts
        {
            // The constructor never sets this, so the list is null on a new instance until
            // assigned; it uses the same CollisionPolyStat generic as the archetype and room
            // stats, with this class as the owner type.
            get;
            set;
        }

        public virtual uint PolygonCount
        {
            get;
            set;
        }

        public virtual uint CollisionCount
        {
            get;
            set;
        }

        public virtual float LodDistance
        {
            get;
            set;
        }
        #endregion // Properties
    } // MapSectionAggregateStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
