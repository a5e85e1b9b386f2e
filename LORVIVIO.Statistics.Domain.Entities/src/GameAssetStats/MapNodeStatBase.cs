using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports
 
    /// <summary>
    /// 
    /// </summary>
    public class MapNodeStatBase : DomainEntityBase
    {
        #region Properties
        /// <summary>
        /// Back reference to our build.
        /// </summary>
        public virtual Build Build
        {
            // This class is the shared base for MapAreaStat and MapSectionStat. It lets a
            // MapAreaStat hold both kinds of node in one child list.
            get;
            set;
        }

        /// <summary>
        /// Back reference to our level asset.
        /// </summary>
        public virtual Level Level
        {
            get;
            set;
        }

        /// <summary>
        /// Back reference to our parent area stat.
        /// </summary>
        public virtual MapAreaStat ParentAreaStat
        {
            // This is null for a top-level area. It is the inverse of
            // MapAreaStat.ChildMapNodeStats.
            get;
            set;
        }
        #endregion // Properties
    } // MapNodeStatBase
    
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
