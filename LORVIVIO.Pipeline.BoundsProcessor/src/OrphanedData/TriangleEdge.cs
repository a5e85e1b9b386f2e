/*
 * Finds the edges that two triangles share and tells whether such an edge lies between triangles
 * on opposite sides of an axis-aligned ray. Each edge stores its endpoints in a canonical order,
 * so the comparer can match the same edge seen from two triangles with plain component equality.
 * GetSharedEdgesFromTriangles fills Triangle1 on matched edges, and IsDividedByRay then reads both
 * triangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    internal class TriangleEdge
    {
        internal TriangleEdge(Vector3f v0, Vector3f v1, Triangle triangle0)
        {
            // Orders the endpoints by squared distance from the origin. Two endpoints at the same
            // distance are ordered by their X, Y and Z components, so an edge matches its
            // reverse.
            if (TriangleEdge.PrecedesCanonically(v0, v1))
            {
                this.V0 = v0;
                this.V1 = v1;
            }
            else
            {
                this.V0 = v1;
                this.V1 = v0;
            }

            this.Triangle0 = triangle0;
        }

        /// <summary>
        /// Example: (3,0,0) against (0,2,0) gives Dist2 values 9 and 4, so (0,2,0) becomes V0;
        /// (1,0,0) against (0,1,0) tie at 1, and the smaller X puts (0,1,0) first.
        /// </summary>
        private static bool PrecedesCanonically(Vector3f a, Vector3f b)
        {
            var distA = a.Dist2(Vector3f.Zero);
            var distB = b.Dist2(Vector3f.Zero);
            if (distA != distB) return distA < distB;
            if (a.X != b.X) return a.X < b.X;
            if (a.Y != b.Y) return a.Y < b.Y;
            // Identical points return false, so the constructor swaps them, which leaves the same
            // edge.
            return a.Z < b.Z;
        }

        internal Vector3f V0 { get; private set; }

        internal Vector3f V1 { get; private set; }

        internal Triangle Triangle0 { get; private set; }

        /// <summary>
        /// Stays null until GetSharedEdgesFromTriangles finds a second triangle with an equal edge.
        /// </summary>
        internal Triangle Triangle1 { get; private set; }

        internal static IEqualityComparer<TriangleEdge> EqualityComparer { get; private set; }

        static TriangleEdge()
        {
            TriangleEdge.EqualityComparer = new TriangleEdgeEqualityComparer();
        }

        /// <summary>
        /// An edge lacking either triangle is never divided; otherwise the result is true only when
        /// exactly one of the two triangles is above the ray.
        /// </summary>
        internal bool IsDividedByRay(Primitive.CardinalAxis axis, float position)
        {
            if (this.Triangle0 == null || this.Triangle1 == null)
            {
                return false;
            }
            bool triangle0AboveRay = this.Triangle0.IsAboveAxiallyAlignedRay(axis, position);
            bool triangle1AboveRay = this.Triangle1.IsAboveAxiallyAlignedRay(axis, position);

            return triangle0AboveRay != triangle1AboveRay;
        }

        internal static IEnumerable<TriangleEdge> GetSharedEdgesFromTriangles(
            IEnumerable<Triangle> triangles)
        {
            List<TriangleEdge> uniqueEdges = new List<TriangleEdge>();
            foreach (Triangle triangle in triangles)
            {
                foreach (TriangleEdge edge in triangle.GetEdges())
                {
                    // Each lookup scans every edge collected so far, comparing canonical endpoints
                    // through EqualityComparer.
                    TriangleEdge cachedEdge =
                        uniqueEdges.AsParallel().FirstOrDefault(existingEdge => TriangleEdge.EqualityComparer.Equals(existingEdge, edge));
                    if (cachedEdge != null)
                    {
                        // The incoming edge is dropped and its triangle is recorded on the first
                        // copy; if a third triangle shares the edge, it replaces the second.
                        cachedEdge.Triangle1 = triangle;
                    }
                    else
                    {
                        uniqueEdges.Add(edge);
                    }
                }
            }
            // Edges seen in only one triangle are left out, and ToArray fixes the result before it
            // is returned.
            return uniqueEdges.Where(edge => edge.Triangle0 != null && edge.Triangle1 != null).ToArray();
        }

        private class TriangleEdgeEqualityComparer : IEqualityComparer<TriangleEdge>
        {
            #region IEqualityComparer<Edge> Implementation

            public bool Equals(TriangleEdge lhs, TriangleEdge rhs)
            {
                return lhs.V0.X == rhs.V0.X && lhs.V0.Y == rhs.V0.Y && lhs.V0.Z == rhs.V0.Z &&
                    lhs.V1.X == rhs.V1.X && lhs.V1.Y == rhs.V1.Y && lhs.V1.Z == rhs.V1.Z;
            }

            /// <summary>
            /// XOR of the six component hashes; canonical ordering already makes reversed edges
            /// equal, and equal edges give equal hashes.
            /// </summary>
            public int GetHashCode(TriangleEdge obj)
            {
                int hash = 0;
                hash ^= obj.V0.X.GetHashCode();
                hash ^= obj.V0.Y.GetHashCode();
                hash ^= obj.V0.Z.GetHashCode();
                hash ^= obj.V1.X.GetHashCode();
                hash ^= obj.V1.Y.GetHashCode();
                hash ^= obj.V1.Z.GetHashCode();

                return hash;
            }
            #endregion // IEqualityComparer<Edge> Implementation
        }
    } // TriangleEdge
}
