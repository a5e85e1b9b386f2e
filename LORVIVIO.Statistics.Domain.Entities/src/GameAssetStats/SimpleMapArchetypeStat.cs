/*
 * Abstract base for map archetype stats that carry collision settings, drawable LOD stats and
 * spawn points; DrawableArchetypeStat and FragmentArchetypeStat derive from it. Being abstract
 * with a protected constructor, it can only be created through a subclass.
 */
using System.Collections.Generic;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion

    /// <summary>
    /// 
    /// </summary>
    public abstract class SimpleMapArchetypeStat : ArchetypeStat
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        protected SimpleMapArchetypeStat()
        {
        }
        #endregion Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("48871690-903A-499C-BFE4-7C022864D141")]
        public virtual bool IsDynamic
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("C625FB20-E5B9-4BF2-A478-141DBBD29DA4")]
        public virtual string CollisionGroup
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("4C234941-1217-4850-B7A7-87FFEB4BF123")]
        public virtual bool ForceBakeCollision
        {
            // ForceBakeCollision and NeverBakeCollision are separate bools, and nothing in this
            // class stops both from being set at once. This identifier differs from the one on
            // EntityStat.ForceBakeCollision.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("B80EE81E-F3A6-494C-BF72-5BD4674B6936")]
        public virtual bool NeverBakeCollision
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("2E96EB8B-18A4-4322-B4E1-4C432BF27357")]
        public virtual IList<DrawableLodStat> DrawableLods
        {
            // DrawableLods and SpawnPointStats start null, since the constructor assigns nothing.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("905F9328-03B0-48A3-918B-D88A1C3E7DF4")]
        public virtual IList<SpawnPointStat> SpawnPointStats
        {
            get;
            set;
        }
        #endregion Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
