using System.Collections.Generic;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Stats of a weapon in a build.
    /// </summary>
    public class WeaponStat : GameAssetStatBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public WeaponStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Per-platform stats; the inverse of WeaponPlatformStat.WeaponStat.
        /// </summary>
        public virtual IList<WeaponPlatformStat> WeaponPlatformStats
        {
            get;
            set;
        }
        #endregion // Properties
    } // WeaponStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
