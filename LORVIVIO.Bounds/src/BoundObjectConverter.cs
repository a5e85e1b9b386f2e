/*
 * Turns bound objects into BVH instances. ToBVH returns a BVH input as it is, copies a Geometry's
 * arrays into a new BVH, and builds one-primitive BVHs for a box, capsule, cylinder or sphere,
 * each with vertices placed around the shape's centroid. CompositeToBVHMap applies ToBVH to each
 * composite child, applies the child's transform, and groups the results by collision type. Every
 * BVH built here uses the same default margin.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Converts a bound object to composed bvhs
    /// </summary>
    public static class BoundObjectConverter
    {
        #region Member Data

        /// <summary>
        /// Used as the margin of every BVH this class builds, replacing any margin the source
        /// object had.
        /// </summary>
        private static readonly float defaultMargin_ = PhysicsConstants.ConcaveDistanceMargin;

        #endregion // Member Data

        #region Public Methods

        /// <summary>
        /// The key is the child's whole flags value, so children marked Mover and children marked
        /// Mover | Weapons go into separate lists. A composite with no children gives an empty map.
        /// </summary>
        public static Dictionary<BNDFile.CollisionType, List<BVH>> CompositeToBVHMap(Composite composite)
        {
            Dictionary<BNDFile.CollisionType, List<BVH>> returnMap = new Dictionary<BNDFile.CollisionType, List<BVH>>();
            foreach (CompositeChild child in composite.Children)
            {
                BVH bvh = ToBVH(child.BoundObject);
                // When the child's bound is already a BVH, ToBVH returns that same object, so the
                // transform is applied to the child's own bvh.
                bvh.TransformVerts(child.BoundToParentTransform);

                if (!returnMap.ContainsKey(child.CollisionType))
                {
                    returnMap.Add(child.CollisionType, new List<BVH>());
                }
                returnMap[child.CollisionType].Add(bvh);
            }

            return returnMap;
        }

        /// <summary>
        /// Converts the supplied bound object to a bvh

        /// </summary>
        public static BVH ToBVH(BoundObject boundObject)
        {
            // Null, or a Composite, matches none of the checks below and reaches the
            // NotSupportedException.
            if (boundObject is BVH)
            {
                return boundObject as BVH;
            }

            if (boundObject is Box)
            {
                return BoxToBVH(boundObject as Box);
            }

            if (boundObject is Capsule)
            {
                return CapsuleToBVH(boundObject as Capsule);
            }

            if (boundObject is Cylinder)
            {
                return CylinderToBVH(boundObject as Cylinder);
            }

            if (boundObject is Geometry)
            {
                return GeometryToBVH(boundObject as Geometry);
            }

            if (boundObject is Sphere)
            {
                return SphereToBVH(boundObject as Sphere);
            }

            throw new NotSupportedException("Unsupported bound object type for bvh conversion");
        }

        #endregion // Public Methods

        #region Conversion Methods

        /// <summary>
        /// Converts the supplied box to a bvh
        /// </summary>
        private static BVH BoxToBVH(Box box)
        {
            // For a size of (2, 4, 6) centred at the origin, the four vertices are (1, 2, -3),
            // (-1, 2, 3), (1, -2, 3) and (-1, -2, -3).
            float halfWidth = box.Size.X * 0.5f;
            float halfHeight = box.Size.Y * 0.5f;
            float halfLength = box.Size.Z * 0.5f;

            VertexData[] verts = new VertexData[]
            {
                new VertexData(new Vector3f(box.Centroid.X + halfWidth, box.Centroid.Y + halfHeight, box.Centroid.Z - halfLength)),
                new VertexData(new Vector3f(box.Centroid.X - halfWidth, box.Centroid.Y + halfHeight, box.Centroid.Z + halfLength)),
                new VertexData(new Vector3f(box.Centroid.X + halfWidth, box.Centroid.Y - halfHeight, box.Centroid.Z + halfLength)),
                new VertexData(new Vector3f(box.Centroid.X - halfWidth, box.Centroid.Y - halfHeight, box.Centroid.Z - halfLength))
            };

            // The box's centroid object itself becomes the centre of gravity. All primitives here
            // use vertices 0 to 3 and material 0, and with empty displacement and shrunk arrays,
            // Save writes "secondSurface: 0" and no shrunk block.
            return new BVH(verts, 0, box.Centroid, defaultMargin_, box.Materials, new Vector4i[0],
                new BVHPrimitive[]
                {
                    new BVHBox(0, 1, 2, 3, 0)
                }, 1, new float[0], 1.0f, new Vector3f[0]);
        }

        /// <summary>
        /// Converts the supplied capsule to a bvh
        /// </summary>
        private static BVH CapsuleToBVH(Capsule capsule)
        {
            // The two ends lie on the Y axis through the centroid, Length apart. For example, a
            // length of 4 at the origin gives (0, -2, 0) and (0, 2, 0).
            VertexData[] verts = new VertexData[]
            {
                new VertexData(new Vector3f(capsule.Centroid.X, capsule.Centroid.Y - (capsule.Length * 0.5f), capsule.Centroid.Z)),
                new VertexData(new Vector3f(capsule.Centroid.X, capsule.Centroid.Y + (capsule.Length * 0.5f), capsule.Centroid.Z))
            };

            return new BVH(verts, 0, new Vector3f(capsule.Centroid.X, capsule.Centroid.Y, capsule.Centroid.Z), defaultMargin_, capsule.Materials, new Vector4i[0],
                new BVHPrimitive[]
                {
                    new BVHCapsule(0, 1, capsule.Radius, 0)
                }, 1, new float[0], 1.0f, new Vector3f[0]);
        }

        /// <summary>
        /// Converts the supplied cylinder to a bvh
        /// </summary>
        private static BVH CylinderToBVH(Cylinder cylinder)
        {
            VertexData[] verts = new VertexData[]
            {
                new VertexData(new Vector3f(cylinder.Centroid.X, cylinder.Centroid.Y - (cylinder.Length * 0.5f), cylinder.Centroid.Z)),
                new VertexData(new Vector3f(cylinder.Centroid.X, cylinder.Centroid.Y + (cylinder.Length * 0.5f), cylinder.Centroid.Z))
            };

            return new BVH(verts, 0, new Vector3f(cylinder.Centroid.X, cylinder.Centroid.Y, cylinder.Centroid.Z), defaultMargin_, cylinder.Materials, new Vector4i[0],
                new BVHPrimitive[]
                {
                    new BVHCylinder(0, 1, cylinder.Radius, 0)
                }, 1, new float[0], 1.0f, new Vector3f[0]);
        }

        /// <summary>
        /// Converts the supplied geometry to a bvh
        /// </summary>
        private static BVH GeometryToBVH(Geometry geometry)
        {
            // The geometry's arrays are passed without copying, and a per-vertex attribute count
            // of 0 means Save writes no "va" lines for this BVH.
            return new BVH(geometry.Verts, 0, geometry.CentreOfGravity, defaultMargin_, geometry.Materials, geometry.MaterialColours, geometry.Primitives, 1, geometry.SecondSurfaceDisplacements, geometry.SecondSurfaceMaxHeight, geometry.ShrunkVerts);
        }

        /// <summary>
        /// Converts the supplied sphere to a bvh
        /// </summary>
        private static BVH SphereToBVH(Sphere sphere)
        {
            VertexData[] verts = new VertexData[]
            {
                new VertexData(sphere.Centroid)
            };

            return new BVH(verts, 0, new Vector3f(sphere.Centroid), defaultMargin_, sphere.Materials, new Vector4i[0],
                new BVHPrimitive[]
                {
                    new BVHSphere(0, sphere.Radius, 0)
                }, 1, new float[0], 1.0f, new Vector3f[0]);
        }

        #endregion // Conversion Methods
    }
}
