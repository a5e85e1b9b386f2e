using GeoAPI.Geometries;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// A spawn point of a level or an archetype.
    /// </summary>
    public class SpawnPointStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public SpawnPointStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string SpawnType
        {
            get;
            set;
        }

        public virtual IPoint Position
        {
            get;
            set;
        }

        /// <summary>
        /// The archetype stat the spawn point belongs to, when it comes from an archetype.
        /// </summary>
        public virtual ArchetypeStat ArchetypeStat
        {
            get;
            set;
        }

        /// <summary>
        /// The level stat the spawn point belongs to, when it is placed in the level.
        /// </summary>
        public virtual LevelStat LevelStat
        {
            get;
            set;
        }

        public virtual EnumReference<LORVIVIO.Model.Common.Map.SpawnPointAvailableModes> AvailabilityMode
        {
            get;
            set;
        }
        #endregion // Properties
    } // SpawnPointStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
