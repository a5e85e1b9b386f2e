/*
 * Map node stat for a MapArea, forming the inner nodes of a tree. Its ChildMapNodeStats may hold
 * further areas or sections, and each child points back through ParentAreaStat from
 * MapNodeStatBase. Update copies only the two data paths from a bundle DTO.
 */
using System.Collections.Generic;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class MapAreaStat : MapNodeStatBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public MapAreaStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public virtual MapArea MapArea
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual IList<MapNodeStatBase> ChildMapNodeStats
        {
            // Typed as MapNodeStatBase so that areas and sections can sit in one list; setting it
            // does not update each child's ParentAreaStat.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string ExportDataPath
        {
            get;
            set;
        }
        
        /// <summary>
        /// 
        /// </summary>
        public virtual string ProcessedDataPath
        {
            get;
            set;
        }
        
        /// <summary>
        /// 
        /// </summary>
        public virtual void Update(MapAreaStatBundleDto bundle)
        {
            // Throws NullReferenceException if bundle is null. MapArea and ChildMapNodeStats are
            // left untouched, and null paths in the bundle are copied as null.
            this.ExportDataPath = bundle.ExportDataPath;
            this.ProcessedDataPath = bundle.ProcessedDataPath;
        }
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
