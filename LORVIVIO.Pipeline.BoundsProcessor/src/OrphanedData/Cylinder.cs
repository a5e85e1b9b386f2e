using System;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    /// <summary>
    /// A cylinder
    /// </summary>
    internal class Cylinder : Primitive
    {
        #region Properties

        /// <summary>
        /// The first vertex
        /// </summary>
        internal VertexData Vert0 { get; private set; }

        /// <summary>
        /// The second vertex
        /// </summary>
        internal VertexData Vert1 { get; private set; }

        /// <summary>
        /// The radius
        /// </summary>
        internal float Radius { get; private set; }

        /// <summary>
        /// The estimated memory usage of this primitive
        /// </summary>
        internal override int EstimatedSize
        {
            // Sums to 28 bytes: 12 + (4 * 2) + 4 + 4, with the multiplication applied before the
            // additions.
            get { return 12 /*vertices*/ + 4 /*material*/ * 2 + 4 /*material colour*/ + 4 /*radius*/; }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="collisionType"></param>
        /// <param name="material"></param>
        /// <param name="materialColour"></param>
        /// <param name="secondSurfaceDisplacements"></param>
        /// <param name="shrunkVerts"></param>
        /// <param name="vert0"></param>
        /// <param name="vert1"></param>
        /// <param name="radius"></param>
        /// <param name="numPerVertAttribs"></param>
        internal Cylinder
        (
            BNDFile.CollisionType collisionType,
            string material,
            Vector4i materialColour,
            float[] secondSurfaceDisplacements,
            Vector3f[] shrunkVerts,
            VertexData vert0,
            VertexData vert1,
            float radius,
            uint numPerVertAttribs
        )
            : base(collisionType, material, materialColour, secondSurfaceDisplacements, shrunkVerts, numPerVertAttribs)
        {
            // Both end points are kept as given; their order is not checked and either may hold
            // the larger coordinates.
            this.Vert0 = vert0;
            this.Vert1 = vert1;
            this.Radius = radius;

            // Determine bounds
            var centreX = (vert0.Position.X + vert1.Position.X) * 0.5f;
            // The XY centre is the midpoint of the two end points, e.g. X of 2 and 6 gives 4. Z
            // plays no part in the 2D extents.
            var centreY = (vert0.Position.Y + vert1.Position.Y) * 0.5f;
            this.CentreXY = new Vector2f(centreX, centreY);

            // The extents come from the two end point positions widened by the radius.
            // Min and Max keep them ordered whichever end point comes first.
            this.MinX = System.Math.Min(vert0.Position.X, vert1.Position.X) - radius;
            this.MaxX = System.Math.Max(vert0.Position.X, vert1.Position.X) + radius;
            this.MinY = System.Math.Min(vert0.Position.Y, vert1.Position.Y) - radius;
            this.MaxY = System.Math.Max(vert0.Position.Y, vert1.Position.Y) + radius;
        }

        #endregion // Constructor
    }

} // LORVIVIO.Pipeline.BoundsProcessor.OrphanedData namespace
