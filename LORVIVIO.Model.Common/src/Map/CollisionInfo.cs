using LORVIVIO.Bounds;

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// Encapsulates information about a collision primitive.
    /// </summary>
    public class CollisionInfo
    {
        /// <summary>
        /// Gets or sets the collision flags associated with this collision primitive.
        /// </summary>
        public BNDFile.CollisionType CollisionFlags { get; set; }

        /// <summary>
        /// Gets or sets the type of collision primitive.
        /// </summary>
        public CollisionPrimitiveType? PrimitiveType { get; set; }

        /// <summary>
        /// Gets or sets the collision primitive count.
        /// </summary>
        public uint Count { get; set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="CollisionInfo"/> class.
        /// </summary>
        /// <param name="colFlags">Collision flags associated with this collision primitive.</param>
        /// <param name="primType">Type of collision primitive.</param>
        public CollisionInfo(BNDFile.CollisionType colFlags, CollisionPrimitiveType? primType)
        {
            // Count is not set here, so it starts at zero until assigned.
            CollisionFlags = colFlags;
            // A null value means the primitive type is not known or not specified.
            PrimitiveType = primType;
        }
    } // CollisionInfo
} // LORVIVIO.Model.Common.Map
