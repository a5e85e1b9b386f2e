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
        #endregion // Properties
    } // SpawnPointStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
