/*
 * Per-room statistics within an interior, derived from GameAssetStatBase: the room's bounding box,
 * TxdExportSizes, the exported geometry size, render and collision polygon counts with a per-type
 * breakdown, and the entity stats placed in the room. It points back to its InteriorArchetypeStat
 * and to the Room asset. It is also the type that EntityStat.RoomStat and PortalStat.RoomStatA and
 * RoomStatB refer to.
 */
using System.Collections.Generic;
using GeoAPI.Geometries;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports
    
    /// <summary>
    /// 
    /// </summary>
    public class RoomStat : GameAssetStatBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public RoomStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Back reference to our archetype stat.
        /// </summary>
        public virtual InteriorArchetypeStat InteriorStat
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual Room Room
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("2AACA486-66F6-4549-A0A4-3DF6D2336947")]
        public virtual IPoint BoundingBoxMin
        {
            // BoundingBoxMin and BoundingBoxMax share one StreamableStat identifier string, as the
            // matching pair in EntityStat does.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("2AACA486-66F6-4549-A0A4-3DF6D2336947")]
        public virtual IPoint BoundingBoxMax
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("12CB557D-2658-43E2-91F7-A9AC512BEB01")]
        public virtual IList<TxdExportSizeStat<RoomStat>> TxdExportSizes
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("0BC59BCE-18E6-4791-9BEF-4E253F93EA4A")]
        public virtual uint ExportGeometrySize
        {
            // ExportGeometrySize, PolygonCount and CollisionPolygonCount are non-nullable uint,
            // unlike the nullable CollisionPolygonCount on MapSectionStat, so an unset value here
            // reads as 0.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("1160AAD0-53EE-451C-9B48-51DFE0216C40")]
        public virtual uint PolygonCount
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("5CBF5A4E-3E49-4CFE-9718-2FA4B1B435B2")]
        public virtual uint CollisionPolygonCount
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("5EF9A177-B413-4E10-8A68-6A67EF8FDFF5")]
        public virtual IList<CollisionPolyStat<RoomStat>> CollisionTypePolygonCounts
        {
            // Entries use RoomStat as their type argument, as TxdExportSizes does. This class has
            // no Update that rebuilds the list, so callers must fill it themselves.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("90E1AFBA-7484-421A-868F-3584C71B3D64")]
        public virtual IList<EntityStat> EntityStats
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
