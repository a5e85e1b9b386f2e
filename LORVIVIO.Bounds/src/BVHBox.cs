using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Representation of a basic box in a BVH object
    /// </summary>
    public class BVHBox : BVHPrimitive
    {
        #region Constructor(s)
        /// <summary>
        /// The four indices refer to vertices in the parent object's vertex list and the material
        /// index to its material list; nothing here checks them against those lists.
        /// </summary>
        public BVHBox(int index0, int index1, int index2, int index3, int materialIndex)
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
        /// Index to the first vertex in the parent BVH object that this Box refers to
        /// </summary>
        public int Index0 { get; private set; }

        /// <summary>
        /// Index to the second vertex in the parent BVH object that this Box refers to
        /// </summary>
        public int Index1 { get; private set; }

        /// <summary>
        /// Index to the third vertex in the parent BVH object that this Box refers to
        /// </summary>
        public int Index2 { get; private set; }

        /// <summary>
        /// Index to the fourth vertex in the parent BVH object that this Box refers to
        /// </summary>
        public int Index3 { get; private set; }

        /// <summary>
        /// Index to the material in the parent BVH object that this Box refers to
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
            // Shares no state with the source, so renumbering the copy later leaves this box
            // unchanged.
            return 
                new BVHBox(this.Index0, this.Index1, this.Index2, this.Index3, this.MaterialIndex);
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
            // Used when appending this box's owner after other data: with 10 vertices and 2
            // materials already present, indices 0,1,2,3 and material 0 become 10,11,12,13 and 2.
            return
                new BVHBox(this.Index0 + vertexRebaseIndex, this.Index1 + vertexRebaseIndex,
                           this.Index2 + vertexRebaseIndex, this.Index3 + vertexRebaseIndex,
                           this.MaterialIndex + materialRebaseIndex);
        }

        /// <summary>
        /// Returns all indices to vertices that are referenced by this primitive
        /// </summary>
        /// <returns>A list of vertex references</returns>
        public override IEnumerable<int> GetVertexIndices()
        {
            // Order matches Index0 to Index3 so callers can pair each position with its slot.
            return new int[] { this.Index0, this.Index1, this.Index2, this.Index3 };
        }

        /// <summary>
        /// Save this object out to a filestream
        /// </summary>
        /// <param name="streamWriter"></param>
        public override void Save(StreamWriter streamWriter)
        {
            // The keyword "box" is written here, but Parse expects it already stripped, so the two
            // are not symmetric on the leading token.
            streamWriter.WriteLine(
                "box {0} {1} {2} {3} {4}", this.Index0, this.Index1, this.Index2, this.Index3,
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
            // Each index is handled on its own, so two corners that pointed at the dead and
            // replacement vertex both end up on the replacement.
            if (this.Index0 == deadVertex)
            {
                // The replacement is stored as given and is not itself shifted, so the caller must
                // pass it already in post-removal numbering.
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
            // Same rule as for vertices: the removed material maps to the replacement, higher ones
            // drop by one, lower ones stay.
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
        /// Method that actually scales a BVH Box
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
            // The box starts empty and grows to cover the four corner positions only; an index
            // outside the array throws.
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
            // Same as the position overload, reading only the Position of each vertex record.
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
        /// Internal method to parse a string which should describe a box blob.
        /// Doesn't parse the box primitive name: this should be quashed already with the type.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static BVHBox Parse(string text)
        {
            // Splitting on single spaces and tabs gives empty tokens for runs of whitespace, which
            // makes int.Parse throw; fields must be separated by exactly one character.
            string[] tokens = text.Split(new char[] { ' ', '\t' });

            // Tokens beyond the fifth are ignored.
            return
                new BVHBox(
                    int.Parse(tokens[0]), int.Parse(tokens[1]), int.Parse(tokens[2]), int.Parse(tokens[3]),
                    int.Parse(tokens[4]));
        }
        #endregion // Internal Methods
    }
}
