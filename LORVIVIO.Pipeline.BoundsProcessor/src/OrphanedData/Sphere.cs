/*
 * Holds a sphere primitive given by one centre vertex and a radius, with its XY centre and XY
 * extents worked out in the constructor.
 */
using LORVIVIO.Bounds;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    internal class Sphere : Primitive
    {
        internal Sphere(BNDFile.CollisionType collisionType, string material, Vector4i materialColour, float[] secondSurfaceDisplacements, Vector3f[] shrunkVerts, VertexData vert0, float radius, uint numPerVertAttribs)
            : base(collisionType, material, materialColour, secondSurfaceDisplacements, shrunkVerts, numPerVertAttribs)
        {
            Vert0 = vert0;
            Radius = radius;
            CentreXY = new Vector2f(vert0.Position.X, vert0.Position.Y);

            // The extents are the centre plus or minus the radius. A centre at (5,−1) with radius
            // 2 gives X from 3 to 7 and Y from −3 to 1.
            MinX = vert0.Position.X - radius;
            MaxX = vert0.Position.X + radius;
            MinY = vert0.Position.Y - radius;
            MaxY = vert0.Position.Y + radius;
        }

        internal VertexData Vert0 { get; private set; }

        internal float Radius { get; private set; }

        /// <summary>
        /// Returns an estimate of the size this primitive would be in a bounds file.
        /// </summary>
        internal override int EstimatedSize
        {
            get { return 22; }
        }
    }
}
