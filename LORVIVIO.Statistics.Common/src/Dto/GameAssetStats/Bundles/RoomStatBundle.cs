using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// Room statistics in bundle form, with plain (non-nullable) counts; the room and interior are
    /// identified by strings.
    /// </summary>
    [DataContract]
    public class RoomStatBundle : GameAssetStatBundleDtoBase
    {
        #region Properties

        /// <summary>
        /// Unique identifier for the interior this room belongs to
        /// </summary>
        [DataMember]
        public String InteriorIdentifier { get; set; }

        /// <summary>
        /// Room identifier
        /// </summary>
        [DataMember]
        public String RoomIdentifier { get; set; }

        /// <summary>
        /// Bounding box for this room
        /// </summary>
        [DataMember]
        public BoundingBox3f BoundingBox { get; set; }

        /// <summary>
        /// Size of this rooms geometry
        /// </summary>
        [DataMember]
        public UInt32 ExportGeometrySize { get; set; }

        /// <summary>
        /// List of names that this rooms exports
        /// </summary>
        [DataMember]
        public List<TxdExportStatDto> TxdExportSizes { get; set; }

        /// <summary>
        /// Count of polygons in this room.
        /// </summary>
        [DataMember]
        public UInt32 PolygonCount { get; set; }

        /// <summary>
        /// Count of collision triangles in this room.
        /// </summary>
        [DataMember]
        public UInt32 CollisionPolygonCount { get; set; }

        /// <summary>
        /// Count of collision per type within this room.
        /// </summary>
        [DataMember]
        public List<CollisionPolyStatDto> CollisionTypePolygonCounts { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public RoomStatBundle()
            : base()
        {
            // Both lists start empty here, so callers can add to them at once without checking for
            // null.
            this.CollisionTypePolygonCounts = new List<CollisionPolyStatDto>();
            // This holds only for objects built by this constructor; a list that is set to null
            // later stays null.
            this.TxdExportSizes = new List<TxdExportStatDto>();
        }
        #endregion // Constructor(s)
    } // RoomStatBundle
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
