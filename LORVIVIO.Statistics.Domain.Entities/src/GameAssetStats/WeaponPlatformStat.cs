/*
 * Platform stat for a weapon that adds only a WeaponStat back reference to the fields it inherits
 * from GameAssetPlatformStatBase; like the other references here, it starts null.
 */
namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class WeaponPlatformStat : GameAssetPlatformStatBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public WeaponPlatformStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public virtual WeaponStat WeaponStat
        {
            get;
            set;
        }
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats
