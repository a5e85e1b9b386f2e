using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// DTO object that represents a portal stat
    /// </summary>
    [DataContract]
    public class PortalStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Name for this portal
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Unique identifier for the first room that this portal connects
        /// </summary>
        [DataMember]
        public UInt32 RoomAIdentifier { get; set; }

        /// <summary>
        /// Unique identifier for the first room that this portal connects (as
        /// a string for serialisation)
        /// </summary>
        [XmlIgnore]
        public String RoomAIdentifierString
        {
            // Text form of RoomAIdentifier; the setter throws on null or on text that is not a
            // uint, such as "-1" or "4294967296".
            get { return this.RoomAIdentifier.ToString(); }
            // Writing "7" sets RoomAIdentifier to 7, and reading it back gives "7".
            set { this.RoomAIdentifier = uint.Parse(value); }
        }

        /// <summary>
        /// Unique identifier for the second room that this portal connects
        /// </summary>
        [DataMember]
        public UInt32 RoomBIdentifier { get; set; }

        /// <summary>
        /// Unique identifier for the second room that this portal connects (as
        /// a string for serialisation)
        /// </summary>
        [XmlIgnore]
        public String RoomBIdentifierString
        {
            // Same rules as RoomAIdentifierString, but for the second room.
            get { return this.RoomBIdentifier.ToString(); }
            // Parse failures throw and leave RoomBIdentifier unchanged.
            set { this.RoomBIdentifier = uint.Parse(value); }
        }

        /// <summary>
        /// Id of the interior stats that hold this object.
        /// </summary>
        [XmlIgnore]
        public Int64 InteriorStatId { get; set; }
        #endregion
    } // PortalStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
