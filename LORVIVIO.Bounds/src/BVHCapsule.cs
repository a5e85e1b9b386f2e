using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Representation of a capsule in a BVH object
    /// </summary>
    public class BVHCapsule : BVHPrimitive
    {
        #region Constructor(s)
        /// <summary>
        /// The two end indices name the centres of the capsule's end caps; the radius is stored
        /// directly and is not tied to any vertex.
        /// </summary>
        public BVHCapsule(int endIndex0, int endIndex1, float radius, int materialIndex)
        {
            this.EndIndex0 = endIndex0;
            this.EndIndex1 = endIndex1;
            this.Radius = radius;
            this.MaterialIndex = materialIndex;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Index to the vertex in the parent BVH object that this Capsule refers to as the center
        /// of the first end
        /// </summary>
        public int EndIndex0 { get; private set; }

        /// <summary>
        /// Index to the vertex in the parent BVH object that this Capsule refers to as the center
        /// of the second end
        /// </summary>
        public int EndIndex1 { get; private set; }

        /// <summary>
        /// The radius of the capsule
        /// </summary>
        public float Radius { get; private set; }

        /// <summary>
        /// Index to the material that this Capsule refers to
        /// </summary>
        public int MaterialIndex { get; private set; }
        #endregion

        #region Overrides for BVHPrimitive
        /// <summary>
        /// Method to make a copy of this BVHPrimitive instance
        /// </summary>
        /// <returns>The copy of this instance</returns>
        public override BVHPrimitive Clone()
        {
            return
                new BVHCapsule(
                    this.EndIndex0, this.EndIndex1, this.Radius, this.MaterialIndex);
        }

        /// <summary>
        /// Method to make a copy of this BVHPrimitive instance
        /// </summary>
        /// <param name="vertexRebaseIndex">The value to add on to all vertex references</param>
        /// <param name="materialRebaseIndex">The value to add on to all material references</param>
        /// <returns>The copy of this instance</returns>
        public override BVHPrimitive Clone(int vertexRebaseIndex, int materialRebaseIndex)
        {
            // Only the indices are rebased; the radius is copied unchanged.
            return
                new BVHCapsule(
                    this.EndIndex0 + vertexRebaseIndex, this.EndIndex1 + vertexRebaseIndex,
                    this.Radius, this.MaterialIndex + materialRebaseIndex);
        }

        /// <summary>
        /// Returns all indices to vertices that are referenced by this primitive
        /// </summary>
        /// <returns>A list of vertex references</returns>
        public override IEnumerable<int> GetVertexIndices()
        {
            // Only the two end centres are returned, so anything built from these indices ignores
            // the radius.
            return new int[] { this.EndIndex0, this.EndIndex1 };
        }

        /// <summary>
        /// Save this object out to a filestream
        /// </summary>
        /// <param name="streamWriter"></param>
        public override void Save(StreamWriter streamWriter)
        {
            // The radius is written with the current culture's default float format, which can
            // lose precision or use a comma separator that float.Parse in another culture would
            // reject.
            streamWriter.WriteLine(
                "capsule {0} {1} {2} {3}", this.EndIndex0, this.EndIndex1, this.Radius, this.MaterialIndex);
        }

        /// <summary>
        /// External method to let this indexed element know that another element has been combined with
        /// a new element and needs the index changing
        /// </summary>
        /// <param name="deadVertex">The index of the vertex that is no longer there and should
        /// be replaced with .../param>
        /// <param name="replacementVertex">The new vertex index that should be used instead</param>
        public override void VertHasBeenCombined(int deadVertex, int replacementVertex)
        {
            // Both ends may map to the same replacement, leaving a capsule whose ends coincide.
            if (this.EndIndex0 == deadVertex)
            {
                this.EndIndex0 = replacementVertex;
            }
            else if (this.EndIndex0 > deadVertex)
            {
                --this.EndIndex0;
            }
            if (this.EndIndex1 == deadVertex)
            {
                this.EndIndex1 = replacementVertex;
            }
            else if (this.EndIndex1 > deadVertex)
            {
                --this.EndIndex1;
            }
        }

        /// <summary>
        /// External method to let this indexed element know that another element has been combined with
        /// a new element and needs the index changing
        /// </summary>
        /// <param name="deadMaterial">The index of the material that is no longer there and should
        /// be replaced with .../param>
        /// <param name="replacementMaterial">The new material index that should be used instead</param>
        public override void MaterialHasBeenCombined(int deadMaterial, int replacementMaterial)
        {
            // The removed material maps to the replacement and higher indices drop by one.
            if (this.MaterialIndex == deadMaterial)
            {
                this.MaterialIndex = replacementMaterial;
            }
            else if (this.MaterialIndex > deadMaterial)
            {
                --this.MaterialIndex;
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Method that actually scales a BVH Capsule
        /// </summary>
        /// <param name="scale">The non-uniform scale to apply to this primitive</param>
        public override void ScaleInternal(Vector3f scale)
        {
            // We need to rescale the radius using a uniform scale from the nonuniform scale.
            // This equates to finding the scaled size of the radius' arbitrary axis (axis isn't stored
            // in the BVH, is used to determine the direction of scaling...). This is approximated by using the
            // average of the three axes.
            float uniformScale = (scale.X + scale.Y + scale.Z) / 3.0f;
            // The mean of the three axes: scale (2, 1, 3) gives 2, so radius 0.5 becomes 1.0; a
            // negative mean gives a negative radius.
            this.Radius *= uniformScale;
        }

        /// <summary>
        /// Method to get the bounding box for this primitive
        /// </summary>
        /// <param name="verts">The list of positions that the primitive can index</param>
        /// <returns>Bounding box for this primitive</returns>
        public override BoundingBox3f GetBoundingBox(Vector3f[] verts)
        {
            // Covers only the two end centres and does not widen by the radius, so the box is
            // smaller than the capsule's surface.
            BoundingBox3f bb = new BoundingBox3f();
            bb.Expand(verts[this.EndIndex0]);
            bb.Expand(verts[this.EndIndex1]);
            return bb;
        }

        /// <summary>
        /// Method to get the bounding box for this primitive
        /// </summary>
        /// <param name="verts">The list of vertex data that the primitive can index</param>
        /// <returns>Bounding box for this primitive</returns>
        public override BoundingBox3f GetBoundingBox(VertexData[] verts)
        {
            // Same as the position overload, with the same omission of the radius.
            BoundingBox3f bb = new BoundingBox3f();
            bb.Expand(verts[this.EndIndex0].Position);
            bb.Expand(verts[this.EndIndex1].Position);
            return bb;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Internal method to parse a string which should describe a capsule blob.
        /// Doesn't parse the capsule primitive name: this should be quashed already with the type.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static BVHCapsule Parse(string text)
        {
            // Exactly one separator character between fields, as for the other primitives.
            string[] tokens = text.Split(new char[] { ' ', '\t' });

            // float.Parse uses the current culture, so the file's decimal separator must match it.
            return
                new BVHCapsule(
                    int.Parse(tokens[0]), int.Parse(tokens[1]), float.Parse(tokens[2]),
                    int.Parse(tokens[3]));
        }
        #endregion // Internal Methods
    }
}
