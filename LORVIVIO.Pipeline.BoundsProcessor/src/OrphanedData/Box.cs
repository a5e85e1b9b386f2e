/*
 * Represents an oriented box primitive by four vertices, from which the constructor derives an XY
 * centre and XY extents used when primitives are binned and packed into BVH blocks. CorrectSkew,
 * when IsSkewed finds the vertex distances uneven, rebuilds the four vertices as corners of a
 * right-angled box placed on an orthonormal frame at the vertex average. LargestDimension and
 * SmallestDimension measure the box from the same vertex sums that CorrectSkew uses. EstimatedSize
 * gives a fixed byte cost per box.
 */
using System;
using System.Linq;
using LORVIVIO.Bounds;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    internal class Box : Primitive
    {
        internal Box(LORVIVIO.Bounds.BNDFile.CollisionType collisionType, string material, LORVIVIO.Base.Math.Vector4i materialColour, float[] secondSurfaceDisplacements, Vector3f[] shrunkVerts, VertexData vert0, VertexData vert1, VertexData vert2, VertexData vert3, uint numPerVertAttribs)
            : base(collisionType, material, materialColour, secondSurfaceDisplacements, shrunkVerts, numPerVertAttribs)
        {
            this.Vert0 = vert0;
            this.Vert1 = vert1;
            this.Vert2 = vert2;
            this.Vert3 = vert3;

            // Ideally you need a rectangle minX, maxX, minY and maxY. BVH doesn't care about the 
            // actual orientation of the primitive so that is good enough.
            float centreX = (vert0.Position.X + vert1.Position.X + vert2.Position.X + vert3.Position.X) * 0.25f;
            float centreY = (vert0.Position.Y + vert1.Position.Y + vert2.Position.Y + vert3.Position.Y) * 0.25f;
            float centreZ = (vert0.Position.Z + vert1.Position.Z + vert2.Position.Z + vert3.Position.Z) * 0.25f;
            // CentreXY is the plain average of the four vertex positions; BVHSplitter compares it
            // against split lines to choose a bin.
            this.CentreXY = new Vector2f(centreX, centreY);
            this.Centre = new Vector3f(centreX, centreY, centreZ);
            // The extents are taken once, from the vertices passed to the constructor.
            this.MinX = Math.Min(vert0.Position.X, Math.Min(vert1.Position.X, Math.Min(vert2.Position.X, vert3.Position.X)));
            this.MaxX = Math.Max(vert0.Position.X, Math.Max(vert1.Position.X, Math.Max(vert2.Position.X, vert3.Position.X)));
            this.MinY = Math.Min(vert0.Position.Y, Math.Min(vert1.Position.Y, Math.Min(vert2.Position.Y, vert3.Position.Y)));
            this.MaxY = Math.Max(vert0.Position.Y, Math.Max(vert1.Position.Y, Math.Max(vert2.Position.Y, vert3.Position.Y)));
        }

        internal void CorrectSkew()
        {
            // Boxes whose vertex distances are already consistent are left exactly as given.
            if (this.IsSkewed)
            {
                // Transform the verts orientation to a right angled plane
                Vector3f vec1 = this.Vert0.Position + this.Vert2.Position - this.Vert1.Position - this.Vert3.Position;
                Vector3f vec2 = this.Vert0.Position + this.Vert1.Position - this.Vert2.Position - this.Vert3.Position;
                // For a box rebuilt below with half sizes hx, hy, hz, vec1 sums to (4hx,0,0), vec2
                // to (0,4hy,0) and vec3 to (0,0,4hz), so each vector points along one box axis.
                Vector3f vec3 = this.Vert1.Position + this.Vert2.Position - this.Vert0.Position - this.Vert3.Position;

                // A quarter of each magnitude gives the half size on that axis; for example, a
                // half size of 3 makes vec1 magnitude 12, and 12 × 0.25 = 3.
                Vector3f halfSizes = new Vector3f(
                    (float)vec1.Magnitude() * 0.25f,
                    (float)vec2.Magnitude() * 0.25f,
                    (float)vec3.Magnitude() * 0.25f);

                // The new vertices are box corners in local space, each keeping the attribute data
                // of the vertex it replaces.
                VertexData v0 = new VertexData(new Vector3f(halfSizes.X, halfSizes.Y, -halfSizes.Z), this.Vert0.AttributeData);
                VertexData v1 = new VertexData(new Vector3f(-halfSizes.X, halfSizes.Y, +halfSizes.Z), this.Vert1.AttributeData);
                VertexData v2 = new VertexData(new Vector3f(halfSizes.X, -halfSizes.Y, +halfSizes.Z), this.Vert2.AttributeData);
                VertexData v3 = new VertexData(new Vector3f(-halfSizes.X, -halfSizes.Y, -halfSizes.Z), this.Vert3.AttributeData);

                Vector3f xAxis = Vector3f.Normalise(vec1);
                Vector3f yAxis = Vector3f.Normalise(vec2);
                Vector3f zAxis = Vector3f.Normalise(vec3);

                // A dot product beyond ±0.7071 means x and z are within about 45 degrees of
                // parallel, so z is rebuilt from x and y instead; either branch keeps xAxis and
                // yields three mutually perpendicular axes.
                float dot = Vector3f.Dot(xAxis, zAxis);
                if (dot < -0.7071f || dot > 0.7071)
                {
                    zAxis = Vector3f.Cross(xAxis, yAxis);
                    yAxis = Vector3f.Cross(zAxis, xAxis);
                }
                else
                {
                    yAxis = Vector3f.Cross(zAxis, xAxis);
                    zAxis = Vector3f.Cross(xAxis, yAxis);
                }

                yAxis.Normalise();
                zAxis.Normalise();
                // The frame origin is the average of the original vertices, the same point the
                // constructor stores as Centre.
                Vector3f position = (this.Vert0.Position + this.Vert1.Position + this.Vert2.Position + this.Vert3.Position) * 0.25f;
                
                Matrix34f transform = new Matrix34f(xAxis, yAxis, zAxis, position);
                transform.Transform(v0.Position);
                transform.Transform(v1.Position);
                transform.Transform(v2.Position);
                transform.Transform(v3.Position);

                // The skew-corrected vertices replace the originals, so later reads of Vert0 to
                // Vert3 see the rebuilt box.
                this.Vert0 = v0;
                this.Vert1 = v1;
                this.Vert2 = v2;
                this.Vert3 = v3;
            }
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

        internal VertexData Vert2
        {
            get;
            private set;
        }

        internal VertexData Vert3
        {
            get;
            private set;
        }

        internal Vector3f Centre
        {
            get;
            private set;
        }

        internal float LargestDimension
        {
            get
            {
                // With factor 0.5 instead of the 0.25 in CorrectSkew, the result is the full
                // extent on that axis: the vec1 magnitude of 12 from the example above gives 6.
                Vector3f vec1 = this.Vert0.Position + this.Vert2.Position - this.Vert1.Position - this.Vert3.Position;
                Vector3f vec2 = this.Vert0.Position + this.Vert1.Position - this.Vert2.Position - this.Vert3.Position;
                Vector3f vec3 = this.Vert1.Position + this.Vert2.Position - this.Vert0.Position - this.Vert3.Position;
                Vector3f halfSizes = new Vector3f(
                    (float)vec1.Magnitude() * 0.5f,
                    (float)vec2.Magnitude() * 0.5f,
                    (float)vec3.Magnitude() * 0.5f);
                return Math.Max(halfSizes.X, Math.Max(halfSizes.Y, halfSizes.Z));
            }
        }

        internal float SmallestDimension
        {
            get
            {
                // Same sums as LargestDimension, returning the shortest full extent instead.
                Vector3f vec1 = this.Vert0.Position + this.Vert2.Position - this.Vert1.Position - this.Vert3.Position;
                Vector3f vec2 = this.Vert0.Position + this.Vert1.Position - this.Vert2.Position - this.Vert3.Position;
                Vector3f vec3 = this.Vert1.Position + this.Vert2.Position - this.Vert0.Position - this.Vert3.Position;
                Vector3f halfSizes = new Vector3f(
                    (float)vec1.Magnitude() * 0.5f,
                    (float)vec2.Magnitude() * 0.5f,
                    (float)vec3.Magnitude() * 0.5f);
                return Math.Min(halfSizes.X, Math.Min(halfSizes.Y, halfSizes.Z));
            }
        }
        
        private bool IsSkewed
        {
            get
            {
                // Pairs distances along opposite edges: vec1 holds distances from Vert0 and vec2
                // the distances between the other three vertices, matched so that each component
                // compares two edges that share no vertex.
                Vector3f vec1 = new Vector3f(
                    (float)this.Vert0.Position.Dist(this.Vert1.Position),
                    (float)this.Vert0.Position.Dist(this.Vert2.Position),
                    (float)this.Vert0.Position.Dist(this.Vert3.Position));

                Vector3f vec2 = new Vector3f(
                    (float)this.Vert2.Position.Dist(this.Vert3.Position),
                    (float)this.Vert1.Position.Dist(this.Vert3.Position),
                    (float)this.Vert1.Position.Dist(this.Vert2.Position));

                Vector3f avg = (vec1 + vec2) * 0.5f;
                Vector3f diff = vec1 - vec2;
                // A pair counts as skewed when the two lengths differ by more than 0.12% of their
                // mean; for example, 10 and 10.02 give a mean of 10.01, a limit near 0.012 and a
                // difference of 0.02, so the box is skewed.
                Vector3f maxChange = avg * maxRelativeSkewFactor_;
                
                return
                    Math.Abs(diff.X) > maxChange.X ||
                    Math.Abs(diff.Y) > maxChange.Y ||
                    Math.Abs(diff.Z) > maxChange.Z;
            }
        }

        internal override int EstimatedSize
        {
            get
            {
                // Fixed per-box cost that BVHSplitter and CompositeBuilder sum and compare with
                // the maximum BVH data size.
                return 38;
            }
        }

        /// <summary>
        /// Relative tolerance for IsSkewed, applied to each averaged edge length.
        /// </summary>
        private const float maxRelativeSkewFactor_ = 0.0012f;
    }
}
