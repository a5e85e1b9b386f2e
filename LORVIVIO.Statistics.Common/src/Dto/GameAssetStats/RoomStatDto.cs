using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;


namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a room stats
    /// </summary>
    [DataContract]
    public class RoomStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Identifier for the room
        /// </summary>
        [DataMember]
        public uint Identifier { get; set; }

        /// <summary>
        /// String version of the identifier
        /// </summary>
        [XmlIgnore]
        public String IdentifierString
        {
            // Text form of Identifier; the setter throws on null, non-numeric, negative or
            // too-large text.
            get { return this.Identifier.ToString(); }
            // Writing "42" sets Identifier to 42 and reads back as "42".
            set { this.Identifier = uint.Parse(value); }
        }

        /// <summary>
        /// Id for the room
        /// </summary>
        [XmlIgnore]
        public Int64 Id { get; set; }

        /// <summary>
        /// List of child shader stats
        /// </summary>
        [DataMember]
        [StreamableStat("EF28D291-09B6-4C14-B124-4DC6230ABE21")]
        public List<ShaderStatDto> ShaderStats { get; set; }

        /// <summary>
        /// Local bounding box for this room.
        /// </summary>
        [DataMember]
        [StreamableStat("2AACA486-66F6-4549-A0A4-3DF6D2336947")]
        public BoundingBox3f BoundingBox { get; set; }

        /// <summary>
        /// List of names that this rooms exports
        /// </summary>
        [StreamableStat("12CB557D-2658-43E2-91F7-A9AC512BEB01")]
        public List<TxdExportStatDto> TxdExportSizes { get; set; }

        /// <summary>
        /// Size of this rooms geometry
        /// </summary>
        [StreamableStat("0BC59BCE-18E6-4791-9BEF-4E253F93EA4A")]
        public UInt32? ExportGeometrySize { get; set; } 

        /// <summary>
        /// Count of polygons in this room.
        /// </summary>
        [StreamableStat("1160AAD0-53EE-451C-9B48-51DFE0216C40")]
        public UInt32? PolygonCount { get; set; }

        /// <summary>
        /// Count of collision triangles in this room.
        /// </summary>
        [StreamableStat("5CBF5A4E-3E49-4CFE-9718-2FA4B1B435B2")]
        public UInt32? CollisionPolygonCount { get; set; }

        /// <summary>
        /// Count of collision per type within this room.
        /// </summary>
        [DataMember]
        [StreamableStat("5EF9A177-B413-4E10-8A68-6A67EF8FDFF5")]
        public List<CollisionPolyStatDto> CollisionPolygonCountBreakdown { get; set; }

        /// <summary>
        /// A list of entities that are within this room.
        /// </summary>
        [DataMember]
        [StreamableStat("90E1AFBA-7484-421A-868F-3584C71B3D64")]
        public List<BasicEntityStatDto> Entities { get; set; }
        #endregion
    } // RoomStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
