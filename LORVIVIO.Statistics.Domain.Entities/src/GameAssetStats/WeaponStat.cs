/*
 * Records one weapon's counts for a build, taking the build link and shader stats from
 * GameAssetStatBase, with size rows per platform in WeaponPlatformStats. The constructor assigns
 * nothing, so on a new instance every reference and list is null and every count is zero.
 */
using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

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
        public virtual Weapon Weapon { get; set; }
        public virtual int PolyCount { get; set; }
        public virtual int CollisionCount { get; set; }
        public virtual int BoneCount { get; set; }
        public virtual int GripCount { get; set; }
        public virtual int MagazineCount { get; set; }
        public virtual int AttachmentCount { get; set; }
        /// <summary>
        /// Nothing here ties LodPolyCount to HasLod; each holds whatever value it is given.
        /// </summary>
        public virtual int LodPolyCount { get; set; }
        public virtual bool HasLod { get; set; }

        /// <summary>
        /// Per-platform stats; the inverse of WeaponPlatformStat.WeaponStat.
        /// </summary>
        public virtual IList<WeaponPlatformStat> WeaponPlatformStats
        {
            // No list is created by default, so a caller must assign one before adding platform
            // stats.
            get;
            set;
        }
        #endregion // Properties
    } // WeaponStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
