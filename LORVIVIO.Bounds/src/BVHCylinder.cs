/*
 * Represents a cylinder primitive inside a bvh by two vertex indices, a radius and a material
 * index. It supports cloning with index offsets, renumbering after vertices or materials are
 * merged, scaling the radius, and reading and writing a single line of the form "cylinder e0 e1
 * radius material".
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LORVIVIO.Bounds
{
    public class BVHCylinder : BVHPrimitive
    {
        #region Constructors

        public BVHCylinder(int endIndex0, int endIndex1, float radius, int materialIndex)
        {
            this.EndIndex0 = endIndex0;
            this.EndIndex1 = endIndex1;
            this.Radius = radius;
            this.MaterialIndex = materialIndex;
        }

        #endregion // Constructors

        #region Properties

        public int EndIndex0
        {
            get;
            private set;
        }

        public int EndIndex1
        {
            get;
            private set;
        }

        public float Radius
        {
            get;
            private set;
        }

        public int MaterialIndex
        {
            get;
            private set;
        }

        #endregion Properties

        #region System.Object Methods

        public override BVHPrimitive Clone()
        {
            return new BVHCylinder(this.EndIndex0, this.EndIndex1, this.Radius, this.MaterialIndex);
        }

        public override BVHPrimitive Clone(int vertexRebaseIndex, int materialRebaseIndex)
        {
            // Offsets are added to both ends and to the material. For example, ends 0 and 1 with
            // material 0, cloned with (10, 2), become ends 10 and 11 with material 2.
            return new BVHCylinder(this.EndIndex0 + vertexRebaseIndex, this.EndIndex1 + vertexRebaseIndex, this.Radius, this.MaterialIndex + materialRebaseIndex);
        }

        #endregion // System.Object Methods

        #region BVHPrimitive Methods

        public override IEnumerable<int> GetVertexIndices()
        {
            // Returns the two end indices in order, e0 first.
            return new int[] { EndIndex0, EndIndex1 };
        }

        public override void Save(StreamWriter streamWriter)
        {
            streamWriter.WriteLine("cylinder {0} {1} {2} {3}", this.EndIndex0, this.EndIndex1, this.Radius, this.MaterialIndex);
        }

        /// <summary>
        /// When dead vertex 3 is replaced by vertex 1, an end equal to 3 becomes 1, an end of 5
        /// drops to 4 because later indices shift down by one, and an end of 2 stays as it is.
        /// </summary>
        public override void VertHasBeenCombined(int deadVertex, int replacementVertex)
        {
            if (EndIndex0 == deadVertex)
            {
                EndIndex0 = replacementVertex;
            }
            else if (EndIndex0 > deadVertex)
            {
                EndIndex0 -= 1;
            }

            if (EndIndex1 == deadVertex)
            {
                EndIndex1 = replacementVertex;
            }
            else if (EndIndex1 > deadVertex)
            {
                EndIndex1 -= 1;
            }
        }

        /// <summary>
        /// Follows the same rule for the material index: an index equal to the dead material takes
        /// the replacement, and an index above it is reduced by one.
        /// </summary>
        public override void MaterialHasBeenCombined(int deadMaterial, int replacementMaterial)
        {
            if (this.MaterialIndex == deadMaterial)
            {
                this.MaterialIndex = replacementMaterial;
            }
            else if (this.MaterialIndex > deadMaterial)
            {
                this.MaterialIndex -= 1;
            }
        }

        public override void ScaleInternal(LORVIVIO.Base.Math.Vector3f scale)
        {
            // Scaling by an average of the scale axes feelds the best!
            float averageScale = (scale.X + scale.Y + scale.Z) / 3.0f;
            // For example, with a scale of (1, 2, 3) the average is 2, so a radius of 0.5 becomes
            // 1.0.
            this.Radius *= averageScale;
        }

        public override LORVIVIO.Base.Math.BoundingBox3f GetBoundingBox(LORVIVIO.Base.Math.Vector3f[] verts)
        {
            // The box is expanded only by the two end positions, so Radius does not widen it.
            LORVIVIO.Base.Math.BoundingBox3f boundingBox = new LORVIVIO.Base.Math.BoundingBox3f();
            boundingBox.Expand(verts[EndIndex0]);
            boundingBox.Expand(verts[EndIndex1]);
            return boundingBox;
        }

        public override LORVIVIO.Base.Math.BoundingBox3f GetBoundingBox(VertexData[] verts)
        {
            LORVIVIO.Base.Math.BoundingBox3f boundingBox = new LORVIVIO.Base.Math.BoundingBox3f();
            boundingBox.Expand(verts[EndIndex0].Position);
            boundingBox.Expand(verts[EndIndex1].Position);
            return boundingBox;
        }

        #endregion // BVHPrimitive Methods
            
        #region Parse Methods

        /// <summary>
        /// The text is the value part of a "cylinder" token, split on spaces and tabs. Consecutive
        /// separators produce empty fields, and both those and any non-numeric field make the parse
        /// calls throw FormatException. Fewer than four fields throw IndexOutOfRangeException.
        /// Int32.Parse and float.Parse use the current culture.
        /// </summary>
        internal static BVHCylinder Parse(string text)
        {
            String[] values = text.Split(new Char[] { ' ', '\t' });
            return new BVHCylinder(Int32.Parse(values[0]), Int32.Parse(values[1]), float.Parse(values[2]), Int32.Parse(values[3]));
        }

        #endregion // Parse Methods
    }
}
