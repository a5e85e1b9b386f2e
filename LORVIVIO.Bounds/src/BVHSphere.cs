using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Representation of a sphere in a BVH object
    /// </summary>
    public class BVHSphere : BVHPrimitive
    {
        #region Constructor(s)
        /// <summary>
        /// One vertex gives the centre; the radius is held here, not in the vertex list.
        /// </summary>
        public BVHSphere(int centreIndex, float radius, int materialIndex)
        {
            this.CentreIndex = centreIndex;
            this.Radius = radius;
            this.MaterialIndex = materialIndex;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Index to the vertex in the parent BVH object that this Sphere refers to as the centre
        /// of the sphere
        /// </summary>
        public int CentreIndex { get; private set; }

        /// <summary>
        /// The radius of the sphere
        /// </summary>
        public float Radius { get; private set; }

        /// <summary>
        /// Index to the material in the parent BVH object that this Sphere refers to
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
            return new BVHSphere(this.CentreIndex, this.Radius, this.MaterialIndex);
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
            // Only the centre index and material are rebased; the radius is copied unchanged.
            return
                new BVHSphere(
                    this.CentreIndex + vertexRebaseIndex, this.Radius, this.MaterialIndex + materialRebaseIndex);
        }

        /// <summary>
        /// Returns all indices to vertices that are referenced by this primitive
        /// </summary>
        /// <returns>A list of vertex references</returns>
        public override IEnumerable<int> GetVertexIndices()
        {
            // Only the centre is returned; the extent comes from the radius.
            return new int[] { this.CentreIndex };
        }

        /// <summary>
        /// Save this object out to a filestream
        /// </summary>
        /// <param name="streamWriter"></param>
        public override void Save(StreamWriter streamWriter)
        {
            // The radius uses the default float format of the current culture, as in the capsule.
            streamWriter.WriteLine(
                "sphere {0} {1} {2}", this.CentreIndex, this.Radius, this.MaterialIndex);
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
            // With dead 3, centre 3 becomes the replacement, 5 becomes 4 and 2 stays 2.
            if (this.CentreIndex == deadVertex)
            {
                this.CentreIndex = replacementVertex;
            }
            else if (this.CentreIndex > deadVertex)
            {
                --this.CentreIndex;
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
        /// Method that actually scales a BVH Sphere
        /// </summary>
        /// <param name="scale">The non-uniform scale to apply to this primitive</param>
        public override void ScaleInternal(Vector3f scale)
        {
            // We need to rescale the radius using a uniform scale from the nonuniform scale.
            // This equates to finding the scaled size of the radius' arbitrary axis (axis isn't stored
            // in the BVH, is used to determine the direction of scaling...). This is approximated by using the
            // average of the three axes.
            float uniformScale = (scale.X + scale.Y + scale.Z) / 3.0f;
            // Averaged scale: (1, 1, 4) gives 2, so the radius doubles even though only Z
            // stretched.
            this.Radius *= uniformScale;
        }

        /// <summary>
        /// Method to get the bounding box for this primitive
        /// </summary>
        /// <param name="verts">The list of positions that the primitive can index</param>
        /// <returns>Bounding box for this primitive</returns>
        public override BoundingBox3f GetBoundingBox(Vector3f[] verts)
        {
            // The box is the centre plus or minus the radius on each axis: centre (1,2,3), radius
            // 0.5 gives (0.5,1.5,2.5) to (1.5,2.5,3.5). A negative radius inverts min and max.
            Vector3f centroid = verts[this.CentreIndex];
            BoundingBox3f box =
                new BoundingBox3f(
                    new Vector3f(centroid.X - this.Radius, centroid.Y - this.Radius, centroid.Z - this.Radius),
                    new Vector3f(centroid.X + this.Radius, centroid.Y + this.Radius, centroid.Z + this.Radius));
            return box;
        }

        /// <summary>
        /// Method to get the bounding box for this primitive
        /// </summary>
        /// <param name="verts">The list of vertex data that the primitive can index</param>
        /// <returns>Bounding box for this primitive</returns>
        public override BoundingBox3f GetBoundingBox(VertexData[] verts)
        {
            Vector3f centroid = verts[this.CentreIndex].Position;
            BoundingBox3f box =
                new BoundingBox3f(
                    new Vector3f(centroid.X - this.Radius, centroid.Y - this.Radius, centroid.Z - this.Radius),
                    new Vector3f(centroid.X + this.Radius, centroid.Y + this.Radius, centroid.Z + this.Radius));
            return box;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Internal method to parse a string which should describe a sphere blob.
        /// Doesn't parse the sphere primitive name: this should be quashed already with the type.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static BVHSphere Parse(string text)
        {
            // Exactly one separator between fields; float.Parse follows the current culture.
            string[] tokens = text.Split(new char[] { ' ', '\t' });

            return
                new BVHSphere(int.Parse(tokens[0]), float.Parse(tokens[1]), int.Parse(tokens[2]));
        }
        #endregion // Internal Methods
    }
}
