/*
 * Represents a capsule primitive by two end vertices and a radius, deriving an XY centre from
 * their midpoint and XY extents widened by the radius, with a fixed byte cost that counts toward
 * the BVH data size limit.
 */
using System;
using System.Linq;
using LORVIVIO.Bounds;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    internal class Capsule : Primitive
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Capsule"/> class.
        /// </summary>
        internal Capsule(LORVIVIO.Bounds.BNDFile.CollisionType collisionType, string material, LORVIVIO.Base.Math.Vector4i materialColour, float[] secondSurfaceDisplacements, Vector3f[] shrunkVerts, VertexData vert0, VertexData vert1, float radius, uint numPerVertAttribs)
            : base(collisionType, material, materialColour, secondSurfaceDisplacements, shrunkVerts, numPerVertAttribs)
        {
            this.Vert0 = vert0;
            this.Vert1 = vert1;
            this.Radius = radius;
            
            float centreX = 0.5f * (vert0.Position.X + vert1.Position.X);
            float centreY = 0.5f * (vert0.Position.Y + vert1.Position.Y);
            this.CentreXY = new Vector2f(centreX, centreY);
            // The extents are padded by the radius on each side; for example, ends at X=2 and X=6
            // with radius 1 give MinX 1, MaxX 7 and a centre X of 4.
            this.MinX = Math.Min(vert0.Position.X, vert1.Position.X) - radius;
            this.MaxX = Math.Max(vert0.Position.X, vert1.Position.X) + radius;
            this.MinY = Math.Min(vert0.Position.Y, vert1.Position.Y) - radius;
            this.MaxY = Math.Max(vert0.Position.Y, vert1.Position.Y) + radius;
        }

        internal VertexData Vert0
        {
            get;
            private set;
        }

        internal VertexData Vert1
        {
            get;
            private set;
        }

        internal float Radius
        {
            get;
            private set;
        }

        internal override int EstimatedSize
        {
            get
            {
                // Fixed per-capsule cost, smaller than a box's 38, added to running totals when
                // primitives are packed into blocks.
                return 28;
            }
        }
    }
}
