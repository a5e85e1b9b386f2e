using System;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Representation of a geometry type found in a BVH object
    /// </summary>
    public class BVHGeometryType
    {
        #region Constructor(s)
        /// <summary>
        /// Describes one combination of collision type and per-vertex options; equal combinations
        /// compare equal through Equals.
        /// </summary>
        public BVHGeometryType(BNDFile.CollisionType collisionType, bool hasMaterialColours,
                               bool hasSecondSurfaceData, bool hasShrunkVerts,
                               uint numPerVertAttributes)
        {
            this.CollisionType = collisionType;
            this.HasMaterialColours = hasMaterialColours;
            this.HasSecondSurfaceData = hasSecondSurfaceData;
            this.HasShrunkVerts = hasShrunkVerts;
            this.NumPerVertAttributes = numPerVertAttributes;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The collision type of this geometry
        /// </summary>
        public BNDFile.CollisionType CollisionType { get; private set; }

        /// <summary>
        /// Whether the geometry has seperate shrunk verts - used when rendering the collision
        /// model
        /// </summary>
        public bool HasShrunkVerts { get; private set; }

        /// <summary>
        /// Whether this geometry has extra vertex data for second surfaces
        /// </summary>
        public bool HasSecondSurfaceData { get; private set; }

        /// <summary>
        /// Whether this geometry has colours per material
        /// </summary>
        public bool HasMaterialColours { get; private set; }

        /// <summary>
        /// Number of per vert attributes that this geometry has per vertex
        /// </summary>
        public uint NumPerVertAttributes { get; private set; }
        #endregion

        #region Object Overrides
        /// <summary>
        /// Override for checking object equality with this type
        /// </summary>
        /// <param name="obj">The object we are comparing with this geometry type</param>
        /// <returns>Whether the geometry type is the same as this one</returns>
        public override bool Equals(object obj)
        {
            // Subclasses also pass this test, and a null object fails it and returns false.
            if (obj is BVHGeometryType)
            {
                BVHGeometryType other = (BVHGeometryType)obj;
                // All five fields must match, including the attribute count.
                return this.CollisionType == other.CollisionType &&
                       this.HasMaterialColours == other.HasMaterialColours &&
                       this.HasSecondSurfaceData == other.HasSecondSurfaceData &&
                       this.HasShrunkVerts == other.HasShrunkVerts && 
                       this.NumPerVertAttributes == other.NumPerVertAttributes;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Override for computing the hash code of this type
        /// </summary>
        /// <returns>The hashcode of this geometry type instance</returns>
        public override int GetHashCode()
        {
            // The attribute count is left out of the hash; equal objects still hash equally, but
            // types differing only in that count collide. The three booleans are XORed, so, for
            // example, swapping which one of two flags is true gives the same hash.
            return this.CollisionType.GetHashCode() ^
                   this.HasMaterialColours.GetHashCode() ^
                   this.HasSecondSurfaceData.GetHashCode() ^
                   this.HasShrunkVerts.GetHashCode();
        }
        #endregion // Object Overrides
    }
}
