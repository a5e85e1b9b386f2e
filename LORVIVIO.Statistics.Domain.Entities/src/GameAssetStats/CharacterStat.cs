/*
 * Stores one character's counts for a build in a table of its own, joined to the shared
 * GameAssetStatBase row, with per-platform sizes in CharacterPlatformStats.
 */
using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// The stats of one character in one build.
    /// </summary>
    public class CharacterStat : GameAssetStatBase
    {
        #region Constructor(s)
        public CharacterStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual Character Character { get; set; }
        public virtual int PolyCount { get; set; }
        public virtual int CollisionCount { get; set; }
        public virtual int BoneCount { get; set; }
        public virtual int ClothPolyCount { get; set; }
        public virtual int ClothCount { get; set; }
        /// <summary>
        /// The constructor does not set this, so it is null on a new instance until a list is
        /// assigned; each item's CharacterStat must point back here, because that side writes
        /// CharacterStatId.
        /// </summary>
        public virtual IList<CharacterPlatformStat> CharacterPlatformStats { get; set; }
        #endregion // Properties
    } // CharacterStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
