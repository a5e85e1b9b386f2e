/*
 * Holds a three-vertex triangle with its XY centroid and XY extents, computed once in the
 * constructor. The normal and edges are built the first time they are asked for and then cached.
 * The tests take an axis and a value. For CardinalAxis.X they compare against Y values, for
 * CardinalAxis.Y against X values, and for any other axis they return false.
 */
using LORVIVIO.Bounds;
using LORVIVIO.Base.Math;
using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    internal class Triangle : Primitive
    {
        /// <summary>
        /// Caches for GetEdges and Normal, filled on first use. The vertices can only be set in the
        /// constructor, so the caches never go stale.
        /// </summary>
        private TriangleEdge[] edges_;
        private Vector3f normal_;

        internal Triangle(BNDFile.CollisionType collisionType, string material, Vector4i materialColour, float[] secondSurfaceDisplacements, Vector3f[] shrunkVerts, VertexData vert0, VertexData vert1, VertexData vert2, uint numPerVertAttribs)
            : base(collisionType, material, materialColour, secondSurfaceDisplacements, shrunkVerts, numPerVertAttribs)
        {
            Vert0 = vert0;
            Vert1 = vert1;
            Vert2 = vert2;

            // Example with vertex X values 0, 3 and 6: centreX = 9 / 3 = 3.
            float centreX = (vert0.Position.X + vert1.Position.X + vert2.Position.X) / 3;
            float centreY = (vert0.Position.Y + vert1.Position.Y + vert2.Position.Y) / 3;
            CentreXY = new Vector2f(centreX, centreY);

            MinX = Math.Min(vert0.Position.X, Math.Min(vert1.Position.X, vert2.Position.X));
            MaxX = Math.Max(vert0.Position.X, Math.Max(vert1.Position.X, vert2.Position.X));
            MinY = Math.Min(vert0.Position.Y, Math.Min(vert1.Position.Y, vert2.Position.Y));
            MaxY = Math.Max(vert0.Position.Y, Math.Max(vert1.Position.Y, vert2.Position.Y));
        }

        internal VertexData Vert0 { get; private set; }

        internal VertexData Vert1 { get; private set; }

        internal VertexData Vert2 { get; private set; }

        internal Vector3f Normal
        {
            get
            {
                if (normal_ == null)
                {
                    // The normal is (Vert1 − Vert0) × (Vert2 − Vert0), normalised, so its
                    // direction follows the winding order of the vertices.
                    normal_ = Vector3f.Cross(Vert1.Position - Vert0.Position, Vert2.Position - Vert0.Position);
                    normal_.Normalise();
                }
                return normal_;
            }
        }

        /// <summary>
        /// Returns an estimate of the size this primitive would be in a bounds file.
        /// </summary>
        internal override int EstimatedSize
        {
            get { return 27; }
        }

        /// <summary>
        /// Checks whether the centroid's coordinate on the other axis lies in the range [min, max],
        /// with both ends included.
        /// </summary>
        internal bool IsWithinAxiallyAlignedArea(CardinalAxis axis, float min, float max)
        {
            if (axis == CardinalAxis.X)
            {
                return CentreXY.Y >= min && CentreXY.Y <= max;
            }
            else if (axis == CardinalAxis.Y)
            {
                return CentreXY.X >= min && CentreXY.X <= max;
            }
            return false;
        }

        /// <summary>
        /// Checks whether pos falls within the triangle's extent on the other axis, with both ends
        /// included. Example for axis X: MinY 1, MaxY 4 and pos 4 return true.
        /// </summary>
        internal bool IsIntersectedByAxiallyAlignedRay(CardinalAxis axis, float pos)
        {
            if (axis == CardinalAxis.X)
            {
                return pos >= MinY && pos <= MaxY;
            }
            else if (axis == CardinalAxis.Y)
            {
                return pos >= MinX && pos <= MaxX;
            }
            return false;
        }

        /// <summary>
        /// Compares the centroid strictly, so a centroid lying exactly on pos counts as not above.
        /// Example for axis X: centroid Y 3 and pos 3 return false.
        /// </summary>
        internal bool IsAboveAxiallyAlignedRay(CardinalAxis axis, float pos)
        {
            if (axis == CardinalAxis.X)
            {
                return CentreXY.Y > pos;
            }
            else if (axis == CardinalAxis.Y)
            {
                return CentreXY.X > pos;
            }
            return false;
        }

        /// <summary>
        /// The first call builds three edges, each pointing back to this triangle. Every later call
        /// returns the same array, so callers always see the same edge objects.
        /// </summary>
        internal IEnumerable<TriangleEdge> GetEdges()
        {
            if (edges_ == null)
            {
                // The edges connect Vert0–Vert1, Vert0–Vert2 and Vert1–Vert2. The middle edge runs
                // from Vert0 to Vert2 rather than following the winding.
                edges_ = 
                    new TriangleEdge[]
                    {
                        new TriangleEdge(Vert0.Position, Vert1.Position, this),
                        new TriangleEdge(Vert0.Position, Vert2.Position, this),
                        new TriangleEdge(Vert1.Position, Vert2.Position, this),
                    };
            }
            return edges_;
        }
    }
}
