using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Representation of a basic quad in a BVH object
    /// </summary>
    public class BVHQuad : BVHPrimitive
    {
        #region Constructor(s)
        /// <summary>
        /// Same layout as a box: four vertex indices and one material index into the parent object.
        /// </summary>
        public BVHQuad(int index0, int index1, int index2, int index3, int materialIndex)
        {
            this.Index0 = index0;
            this.Index1 = index1;
            this.Index2 = index2;
            this.Index3 = index3;
            this.MaterialIndex = materialIndex;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Index to the first vertex in the parent BVH object that this Quad refers to
        /// </summary>
        public int Index0 { get; private set; }

        /// <summary>
        /// Index to the second vertex in the parent BVH object that this Quad refers to
        /// </summary>
        public int Index1 { get; private set; }

        /// <summary>
        /// Index to the third vertex in the parent BVH object that this Quad refers to
        /// </summary>
        public int Index2 { get; private set; }

        /// <summary>
        /// Index to the fourth vertex in the parent BVH object that this Quad refers to
        /// </summary>
        public int Index3 { get; private set; }

        /// <summary>
        /// Index to the material in the parent BVH object that this Quad refers to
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
                new BVHQuad(this.Index0, this.Index1, this.Index2, this.Index3, this.MaterialIndex);
        }

        /// <summary>
        /// Method to make a copy of this BVHPrimitive instance, accounting for a change of
        /// index ordering in the outside world
        /// </summary>
        /// <param name="vertexRebaseIndex">The value to add on to all vertex references</param>
        /// <param name="materialRebaseIndex">The value to add on to all material references</param>
        /// <returns>The copy of this instance</returns>
        public override BVHPrimitive Clone(int vertexRebaseIndex, int materialRebaseIndex)
        {
            // Adds the vertex offset to all four corners and the material offset to the material
            // index.
            return
                new BVHQuad(this.Index0 + vertexRebaseIndex, this.Index1 + vertexRebaseIndex,
                            this.Index2 + vertexRebaseIndex, this.Index3 + vertexRebaseIndex,
                            this.MaterialIndex + materialRebaseIndex);
        }

        /// <summary>
        /// Returns all indices to vertices that are referenced by this primitive
        /// </summary>
        /// <returns>A list of vertex references</returns>
        public override IEnumerable<int> GetVertexIndices()
        {
            // Returned in corner order Index0 to Index3.
            return new int[] { this.Index0, this.Index1, this.Index2, this.Index3 };
        }

        /// <summary>
        /// Save this object out to a filestream
        /// </summary>
        /// <param name="streamWriter"></param>
        public override void Save(StreamWriter streamWriter)
        {
            // Four trailing zeros follow the material on save; Parse reads only the first five
            // tokens, so whatever is there is dropped on load.
            streamWriter.WriteLine(
                "quad {0} {1} {2} {3} {4} 0 0 0 0", this.Index0, this.Index1, this.Index2, this.Index3,
                this.MaterialIndex);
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
            // Each corner is remapped independently: the dead vertex becomes the replacement and
            // higher indices shift down by one.
            if (this.Index0 == deadVertex)
            {
                this.Index0 = replacementVertex;
            }
            else if (this.Index0 > deadVertex)
            {
                --this.Index0;
            }
            if (this.Index1 == deadVertex)
            {
                this.Index1 = replacementVertex;
            }
            else if (this.Index1 > deadVertex)
            {
                --this.Index1;
            }
            if (this.Index2 == deadVertex)
            {
                this.Index2 = replacementVertex;
            }
            else if (this.Index2 > deadVertex)
            {
                --this.Index2;
            }
            if (this.Index3 == deadVertex)
            {
                this.Index3 = replacementVertex;
            }
            else if (this.Index3 > deadVertex)
            {
                --this.Index3;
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
            // The removed material maps to the replacement and higher ones drop by one.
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
        /// Method that actually scales a BVH Quad
        /// </summary>
        /// <param name="scale">The non-uniform scale to apply to this primitive</param>
        public override void ScaleInternal(Vector3f scale)
        {
            // This is just a 'normal' primitive - nothing radius based, just the verts to transform.
            // They get transformed seperately so we don't have to do anything here.
        }

        /// <summary>
        /// Method to get the bounding box for this primitive
        /// </summary>
        /// <param name="verts">The list of positions that the primitive can index</param>
        /// <returns>Bounding box for this primitive</returns>
        public override BoundingBox3f GetBoundingBox(Vector3f[] verts)
        {
            // Covers just the four corners.
            BoundingBox3f bb = new BoundingBox3f();
            bb.Expand(verts[this.Index0]);
            bb.Expand(verts[this.Index1]);
            bb.Expand(verts[this.Index2]);
            bb.Expand(verts[this.Index3]);
            return bb;
        }

        /// <summary>
        /// Method to get the bounding box for this primitive
        /// </summary>
        /// <param name="verts">The list of vertex data that the primitive can index</param>
        /// <returns>Bounding box for this primitive</returns>
        public override BoundingBox3f GetBoundingBox(VertexData[] verts)
        {
            BoundingBox3f bb = new BoundingBox3f();
            bb.Expand(verts[this.Index0].Position);
            bb.Expand(verts[this.Index1].Position);
            bb.Expand(verts[this.Index2].Position);
            bb.Expand(verts[this.Index3].Position);
            return bb;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Internal method to parse a string which should describe a quad blob.
        /// Doesn't parse the quad primitive name: this should be quashed already with the type.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static BVHQuad Parse(string text)
        {
            // Single-character separators only; repeated spaces produce empty tokens that fail to
            // parse.
            string[] tokens = text.Split(new char[] { ' ', '\t' });

            return
                new BVHQuad(
                    int.Parse(tokens[0]), int.Parse(tokens[1]), int.Parse(tokens[2]), int.Parse(tokens[3]),
                    int.Parse(tokens[4]));
        }
        #endregion // Internal Methods
    }
}
