using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// Number of collision polygons with one set of collision flags.
    /// </summary>
    [DataContract]
    public class CollisionPolyStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// The collision type flags, as their numeric value.
        /// </summary>
        [DataMember]
        public UInt32 CollisionFlags { get; set; }

        [DataMember]
        public UInt32 PolygonCount { get; set; }

        /// <summary>
        /// Null when the primitive type is not known.
        /// </summary>
        [DataMember]
        public CollisionPrimitiveType? PrimitiveType { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public CollisionPolyStatDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CollisionPolyStatDto(UInt32 collisionFlags, UInt32 polygonCount)
        {
            this.CollisionFlags = collisionFlags;
            this.PolygonCount = polygonCount;
        }
        #endregion // Constructor(s)
    } // CollisionPolyStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
