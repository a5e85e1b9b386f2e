using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Base class for all primitives within a bvh
    /// </summary>
    public abstract class BVHPrimitive
    {
        #region Public Methods

        /// <summary>
        /// Clones the this primitive.
        /// </summary>
        public abstract BVHPrimitive Clone();

        /// <summary>
        /// Clones the this primitive and reapplies the neccessary indices.
        /// </summary>
        public abstract BVHPrimitive Clone(int vertexRebaseIndex, int materialRebaseIndex);

        /// <summary>
        /// Gets an enumeration of the vertices that contribute to the make this primitive.
        /// </summary>
        public abstract IEnumerable<int> GetVertexIndices();

        /// <summary>
        /// Save to disk
        /// </summary>
        public abstract void Save(StreamWriter streamWriter);

        /// <summary>
        /// Call so this primitive knows what its vert indices mean after a combine was done on a vertex
        /// </summary>
        public abstract void VertHasBeenCombined(int deadVertex, int replacementVertex);

        /// <summary>
        /// Call so this primitive knows what its 'material' indices mean after a combine was done on a vertex
        /// </summary>
        public abstract void MaterialHasBeenCombined(int deadMaterial, int replacementMaterial);

        /// <summary>
        /// Changes non-vertex dimensions only; vertex positions are scaled separately by the owning
        /// BVH.
        /// </summary>
        public abstract void ScaleInternal(Vector3f scale);

        public abstract BoundingBox3f GetBoundingBox(Vector3f[] verts);

        public abstract BoundingBox3f GetBoundingBox(VertexData[] verts);
        #endregion // Public Methods
    }
} // namespace LORVIVIO.Bounds
