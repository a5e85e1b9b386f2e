/*
 * Turns the primitives stored in a BVH into standalone orphaned primitives, and turns those
 * orphaned primitives into composite children. FromBVHPrimitive gathers each primitive's material,
 * palette colour and per-vertex data from the BVH's shared arrays. The ToCompositeChild methods
 * rebuild boxes, capsules, cylinders and spheres as bounds that sit at their local origin, each
 * with a Matrix34f that places it. Triangles are grouped by collision type into BVHBuilders, and
 * each group becomes one geometry child. The methods keep no state between calls, so they can be
 * called in any order.
 */
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;
using LORVIVIO.ManagedRage;
using LORVIVIO.Pipeline.BoundsProcessor.BVHBuilder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    /// <summary>
    /// Converts BVH primitives to orphaned primitives and orphaned primitives to composite children.
    /// </summary>
    internal static class PrimitiveConverter
    {
        /// <summary>
        /// Picks a branch by the primitive's runtime type, and every branch follows the same steps.
        /// Its indices are used to read bvh.Verts, bvh.SecondSurfaceDisplacements and
        /// bvh.ShrunkVerts, which are indexed by the same vertex numbers. A triangle has three
        /// indices, a box or quad four, a capsule or cylinder two end indices, and a sphere one
        /// centre index. Any other primitive type throws NotSupportedException.
        /// </summary>
        internal static Primitive FromBVHPrimitive(BVHPrimitive bvhPrimitive, BVH bvh, BNDFile.CollisionType collisionType)
        {
            if (bvhPrimitive is BVHTriangle)
            {
                BVHTriangle triangle = (BVHTriangle)bvhPrimitive;
                // The material index selects the material string, and BVHMaterial parses that
                // string so the palette index can be read from it.
                string material = bvh.Materials[triangle.MaterialIndex];
                BVHMaterial materialInfo = new BVHMaterial(material);

                Vector4i materialColour = null;
                // A palette index of 0 means the primitive has no colour, and materialColour stays
                // null. Any other value is one-based into MaterialColours, so a palette index of 3
                // reads MaterialColours[2].
                if (materialInfo.PaletteIndex != 0)
                {
                    materialColour = bvh.MaterialColours[materialInfo.PaletteIndex - 1];
                }

                float[] secondSurfaceDisplacement = null;
                // An empty displacement array means the BVH carries no second surface, so null
                // goes to the primitive. Otherwise the primitive gets one value for each of its
                // vertices, in its own index order.
                if (bvh.SecondSurfaceDisplacements.Length > 0)
                {
                    secondSurfaceDisplacement = new float[3];
                    secondSurfaceDisplacement[0] = bvh.SecondSurfaceDisplacements[triangle.Index0];
                    secondSurfaceDisplacement[1] = bvh.SecondSurfaceDisplacements[triangle.Index1];
                    secondSurfaceDisplacement[2] = bvh.SecondSurfaceDisplacements[triangle.Index2];
                }

                Vector3f[] shrunkVerts = null;
                // Shrunk vertices follow the same rule: null when the BVH has none, otherwise one
                // per primitive vertex in index order.
                if (bvh.ShrunkVerts.Length > 0)
                {
                    shrunkVerts = new Vector3f[3];
                    shrunkVerts[0] = bvh.ShrunkVerts[triangle.Index0];
                    shrunkVerts[1] = bvh.ShrunkVerts[triangle.Index1];
                    shrunkVerts[2] = bvh.ShrunkVerts[triangle.Index2];
                }

                // Each VertexData starts from the position alone. Attribute data is attached only
                // when the BVH declares per-vertex attributes.
                VertexData vert0 = new VertexData(bvh.Verts[triangle.Index0].Position);
                VertexData vert1 = new VertexData(bvh.Verts[triangle.Index1].Position);
                VertexData vert2 = new VertexData(bvh.Verts[triangle.Index2].Position);
                if (bvh.NumPerVertAttributes > 0)
                {
                    vert0.AttributeData = bvh.Verts[triangle.Index0].AttributeData;
                    vert1.AttributeData = bvh.Verts[triangle.Index1].AttributeData;
                    vert2.AttributeData = bvh.Verts[triangle.Index2].AttributeData;
                }

                // NumPerVertAttributes is passed on so the primitive keeps track of how many
                // attributes each vertex carries.
                return new Triangle(collisionType, material, materialColour, secondSurfaceDisplacement, shrunkVerts, vert0, vert1, vert2, bvh.NumPerVertAttributes);
            }
            else if (bvhPrimitive is BVHBox)
            {
                // A box has four corner indices, in the order Index0 to Index3.
                // ToCompositeChildBox relies on that order as Vert0 to Vert3 when it works out the
                // box axes.
                BVHBox box = (BVHBox)bvhPrimitive;
                string material = bvh.Materials[box.MaterialIndex];
                BVHMaterial materialInfo = new BVHMaterial(material);

                Vector4i materialColour = null;
                if (materialInfo.PaletteIndex != 0)
                {
                    materialColour = bvh.MaterialColours[materialInfo.PaletteIndex - 1];
                }

                float[] secondSurfaceDisplacement = null;
                if (bvh.SecondSurfaceDisplacements.Length > 0)
                {
                    // A box gets four displacement values, one for each corner.
                    secondSurfaceDisplacement = new float[4];
                    secondSurfaceDisplacement[0] = bvh.SecondSurfaceDisplacements[box.Index0];
                    secondSurfaceDisplacement[1] = bvh.SecondSurfaceDisplacements[box.Index1];
                    secondSurfaceDisplacement[2] = bvh.SecondSurfaceDisplacements[box.Index2];
                    secondSurfaceDisplacement[3] = bvh.SecondSurfaceDisplacements[box.Index3];
                }

                Vector3f[] shrunkVerts = null;
                if (bvh.ShrunkVerts.Length > 0)
                {
                    shrunkVerts = new Vector3f[4];
                    shrunkVerts[0] = bvh.ShrunkVerts[box.Index0];
                    shrunkVerts[1] = bvh.ShrunkVerts[box.Index1];
                    shrunkVerts[2] = bvh.ShrunkVerts[box.Index2];
                    shrunkVerts[3] = bvh.ShrunkVerts[box.Index3];
                }

                VertexData vert0 = new VertexData(bvh.Verts[box.Index0].Position);
                VertexData vert1 = new VertexData(bvh.Verts[box.Index1].Position);
                VertexData vert2 = new VertexData(bvh.Verts[box.Index2].Position);
                VertexData vert3 = new VertexData(bvh.Verts[box.Index3].Position);
                if (bvh.NumPerVertAttributes > 0)
                {
                    vert0.AttributeData = bvh.Verts[box.Index0].AttributeData;
                    vert1.AttributeData = bvh.Verts[box.Index1].AttributeData;
                    vert2.AttributeData = bvh.Verts[box.Index2].AttributeData;
                    vert3.AttributeData = bvh.Verts[box.Index3].AttributeData;
                }

                return new Box(collisionType, material, materialColour, secondSurfaceDisplacement, shrunkVerts, vert0, vert1, vert2, vert3, bvh.NumPerVertAttributes);
            }
            else if (bvhPrimitive is BVHCapsule)
            {
                // A capsule is stored as two end-point indices plus a radius. Only the two end
                // vertices are gathered here.
                BVHCapsule capsule = (BVHCapsule)bvhPrimitive;
                string material = bvh.Materials[capsule.MaterialIndex];
                BVHMaterial materialInfo = new BVHMaterial(material);

                Vector4i materialColour = null;
                if (materialInfo.PaletteIndex != 0)
                {
                    materialColour = bvh.MaterialColours[materialInfo.PaletteIndex - 1];
                }

                float[] secondSurfaceDisplacement = null;
                if (bvh.SecondSurfaceDisplacements.Length > 0)
                {
                    secondSurfaceDisplacement = new float[2];
                    secondSurfaceDisplacement[0] = bvh.SecondSurfaceDisplacements[capsule.EndIndex0];
                    secondSurfaceDisplacement[1] = bvh.SecondSurfaceDisplacements[capsule.EndIndex1];
                }

                Vector3f[] shrunkVerts = null;
                if (bvh.ShrunkVerts.Length > 0)
                {
                    shrunkVerts = new Vector3f[2];
                    shrunkVerts[0] = bvh.ShrunkVerts[capsule.EndIndex0];
                    shrunkVerts[1] = bvh.ShrunkVerts[capsule.EndIndex1];
                }

                VertexData vert0 = new VertexData(bvh.Verts[capsule.EndIndex0].Position);
                VertexData vert1 = new VertexData(bvh.Verts[capsule.EndIndex1].Position);
                if (bvh.NumPerVertAttributes > 0)
                {
                    vert0.AttributeData = bvh.Verts[capsule.EndIndex0].AttributeData;
                    vert1.AttributeData = bvh.Verts[capsule.EndIndex1].AttributeData;
                }

                // The radius comes straight from the BVH capsule. ToCompositeChildCapsule later
                // takes the length from the distance between the two ends.
                return new Capsule(collisionType, material, materialColour, secondSurfaceDisplacement, shrunkVerts, vert0, vert1, capsule.Radius, bvh.NumPerVertAttributes);
            }
            else if (bvhPrimitive is BVHCylinder)
            {
                // A cylinder is handled the same way as a capsule: two end indices and a radius.
                BVHCylinder cylinder = (BVHCylinder)bvhPrimitive;
                string material = bvh.Materials[cylinder.MaterialIndex];
                BVHMaterial materialInfo = new BVHMaterial(material);

                Vector4i materialColour = null;
                if (materialInfo.PaletteIndex != 0)
                {
                    materialColour = bvh.MaterialColours[materialInfo.PaletteIndex - 1];
                }

                float[] secondSurfaceDisplacement = null;
                if (bvh.SecondSurfaceDisplacements.Length > 0)
                {
                    secondSurfaceDisplacement = new float[2];
                    secondSurfaceDisplacement[0] = bvh.SecondSurfaceDisplacements[cylinder.EndIndex0];
                    secondSurfaceDisplacement[1] = bvh.SecondSurfaceDisplacements[cylinder.EndIndex1];
                }

                Vector3f[] shrunkVerts = null;
                if (bvh.ShrunkVerts.Length > 0)
                {
                    shrunkVerts = new Vector3f[2];
                    shrunkVerts[0] = bvh.ShrunkVerts[cylinder.EndIndex0];
                    shrunkVerts[1] = bvh.ShrunkVerts[cylinder.EndIndex1];
                }

                VertexData vert0 = new VertexData(bvh.Verts[cylinder.EndIndex0].Position);
                VertexData vert1 = new VertexData(bvh.Verts[cylinder.EndIndex1].Position);
                if (bvh.NumPerVertAttributes > 0)
                {
                    vert0.AttributeData = bvh.Verts[cylinder.EndIndex0].AttributeData;
                    vert1.AttributeData = bvh.Verts[cylinder.EndIndex1].AttributeData;
                }

                return new Cylinder(collisionType, material, materialColour, secondSurfaceDisplacement, shrunkVerts, vert0, vert1, cylinder.Radius, bvh.NumPerVertAttributes);
            }
            else if (bvhPrimitive is BVHQuad)
            {
                // A quad has four indices, gathered in the same way as a box, but it becomes a
                // Quad primitive rather than a Box.
                BVHQuad quad = (BVHQuad)bvhPrimitive;
                string material = bvh.Materials[quad.MaterialIndex];
                BVHMaterial materialInfo = new BVHMaterial(material);

                Vector4i materialColour = null;
                if (materialInfo.PaletteIndex != 0)
                {
                    materialColour = bvh.MaterialColours[materialInfo.PaletteIndex - 1];
                }

                float[] secondSurfaceDisplacement = null;
                if (bvh.SecondSurfaceDisplacements.Length > 0)
                {
                    secondSurfaceDisplacement = new float[4];
                    secondSurfaceDisplacement[0] = bvh.SecondSurfaceDisplacements[quad.Index0];
                    secondSurfaceDisplacement[1] = bvh.SecondSurfaceDisplacements[quad.Index1];
                    secondSurfaceDisplacement[2] = bvh.SecondSurfaceDisplacements[quad.Index2];
                    secondSurfaceDisplacement[3] = bvh.SecondSurfaceDisplacements[quad.Index3];
                }

                Vector3f[] shrunkVerts = null;
                if (bvh.ShrunkVerts.Length > 0)
                {
                    shrunkVerts = new Vector3f[4];
                    shrunkVerts[0] = bvh.ShrunkVerts[quad.Index0];
                    shrunkVerts[1] = bvh.ShrunkVerts[quad.Index1];
                    shrunkVerts[2] = bvh.ShrunkVerts[quad.Index2];
                    shrunkVerts[3] = bvh.ShrunkVerts[quad.Index3];
                }

                VertexData vert0 = new VertexData(bvh.Verts[quad.Index0].Position);
                VertexData vert1 = new VertexData(bvh.Verts[quad.Index1].Position);
                VertexData vert2 = new VertexData(bvh.Verts[quad.Index2].Position);
                VertexData vert3 = new VertexData(bvh.Verts[quad.Index3].Position);
                if (bvh.NumPerVertAttributes > 0)
                {
                    vert0.AttributeData = bvh.Verts[quad.Index0].AttributeData;
                    vert1.AttributeData = bvh.Verts[quad.Index1].AttributeData;
                    vert2.AttributeData = bvh.Verts[quad.Index2].AttributeData;
                    vert3.AttributeData = bvh.Verts[quad.Index3].AttributeData;
                }
                
                return new Quad(collisionType, material, materialColour, secondSurfaceDisplacement, shrunkVerts, vert0, vert1, vert2, vert3, bvh.NumPerVertAttributes);
            }
            else if (bvhPrimitive is BVHSphere)
            {
                // A sphere references a single vertex, its centre. The displacement and shrunk
                // arrays therefore get one element each.
                BVHSphere sphere = (BVHSphere)bvhPrimitive;
                string material = bvh.Materials[sphere.MaterialIndex];
                BVHMaterial materialInfo = new BVHMaterial(material);

                Vector4i materialColour = null;
                if (materialInfo.PaletteIndex != 0)
                {
                    materialColour = bvh.MaterialColours[materialInfo.PaletteIndex - 1];
                }

                float[] secondSurfaceDisplacement = null;
                if (bvh.SecondSurfaceDisplacements.Length > 0)
                {
                    secondSurfaceDisplacement = new float[1];
                    secondSurfaceDisplacement[0] = bvh.SecondSurfaceDisplacements[sphere.CentreIndex];
                }

                Vector3f[] shrunkVerts = null;
                if (bvh.ShrunkVerts.Length > 0)
                {
                    shrunkVerts = new Vector3f[1];
                    shrunkVerts[0] = bvh.ShrunkVerts[sphere.CentreIndex];
                }

                VertexData vert0 = new VertexData(bvh.Verts[sphere.CentreIndex].Position);
                if (bvh.NumPerVertAttributes > 0)
                {
                    vert0.AttributeData = bvh.Verts[sphere.CentreIndex].AttributeData;
                }

                return new Sphere(collisionType, material, materialColour, secondSurfaceDisplacement, shrunkVerts, vert0, sphere.Radius, bvh.NumPerVertAttributes);
            }
            else
            {
                // Reached for any BVHPrimitive subtype that none of the branches above handles.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Rebuilds a box from four corner points. Its three axes come from sums and differences of
        /// the corners, and its centre is their average. Example with corners relative to the
        /// centre at A+B−C, −A+B+C, A−B+C and −A−B−C: sideA = 4A, sideB = 4B, sideC = 4C, and the
        /// centre averages to the origin. The size is then half of each magnitude, which gives
        /// 2|A|, 2|B| and 2|C|.
        /// </summary>
        internal static CompositeChild ToCompositeChildBox(Box orphanedBox)
        {
            Vector3f sideAVec = orphanedBox.Vert0.Position + orphanedBox.Vert2.Position - orphanedBox.Vert1.Position - orphanedBox.Vert3.Position;
            Vector3f sideBVec = orphanedBox.Vert0.Position + orphanedBox.Vert1.Position - orphanedBox.Vert2.Position - orphanedBox.Vert3.Position;
            Vector3f sideCVec = orphanedBox.Vert1.Position + orphanedBox.Vert2.Position - orphanedBox.Vert0.Position - orphanedBox.Vert3.Position;

            Vector3f sideAUnitVector = Vector3f.Normalise(sideAVec);
            Vector3f sideBUnitVector = Vector3f.Normalise(sideBVec);
            // The third axis is the cross product of the first two, so the basis follows their
            // handedness. sideCVec is used only for its length in the size.
            Vector3f sideCUnitVector = Vector3f.Cross(sideAUnitVector, sideBUnitVector);

            Vector3f centre = (orphanedBox.Vert0.Position + orphanedBox.Vert1.Position + orphanedBox.Vert2.Position + orphanedBox.Vert3.Position) * 0.25f;
            // The rotation columns and the centre go into the matrix. The Bounds.Box itself stays
            // centred at the origin, with its centre of mass at zero.
            Matrix34f matrix = new Matrix34f(sideAUnitVector, sideBUnitVector, sideCUnitVector, centre);

            Vector3f size = new Vector3f((float)sideAVec.Magnitude() * 0.5f, (float)sideBVec.Magnitude() * 0.5f, (float)sideCVec.Magnitude() * 0.5f);
            Vector3f com = new Vector3f(0.0f, 0.0f, 0.0f);
            // The composite bound gets a single-element material list that holds the primitive's
            // material string.
            string[] materials = { orphanedBox.Material };
            LORVIVIO.Bounds.Box box = new LORVIVIO.Bounds.Box(size, com, materials);
            return new CompositeChild(orphanedBox.CollisionType, box, matrix);
        }

        /// <summary>
        /// Rebuilds a capsule as a bound along one local axis. The axis is the vector from Vert0 to
        /// Vert1, the length is the distance between the two end points, and the centre is their
        /// midpoint. The capsule axis goes into the matrix as its second vector, and two
        /// perpendicular vectors are built for the first and third.
        /// </summary>
        internal static CompositeChild ToCompositeChildCapsule(Capsule orphanedCapsule)
        {
            Vector3f sideAVec = orphanedCapsule.Vert1.Position - orphanedCapsule.Vert0.Position;
            float length = (float)sideAVec.Magnitude();
            Vector3f centre = orphanedCapsule.Vert0.Position + (sideAVec * 0.5f);

            Vector3f unitVectorToZDown = new Vector3f(1.0f, 0.0f, 0.0f);
            Vector3f unitVectorToXDown = new Vector3f(0.0f, 0.0f, 1.0f);
            Vector3f xPos;
            Vector3f yPos;

            Vector3f sideAUnitVector = Vector3f.Normalise(sideAVec);
            // The dot product with (0,0,1) measures how close the capsule axis lies to Z. This
            // decides which fixed vector is crossed with the axis, so the cross product never uses
            // a reference vector that nearly lines up with the axis.
            float direction = Vector3f.Dot(sideAUnitVector, unitVectorToXDown);
        
            // Axis (0,0,1): the dot is 1, so yPos = (1,0,0)×(0,0,1) = (0,−1,0) and xPos =
            // (0,0,1)×(0,−1,0) = (1,0,0).
            if (direction < -0.7071f || direction > 0.7071)
            {
                yPos = Vector3f.Cross(unitVectorToZDown, sideAUnitVector);
                xPos = Vector3f.Cross(sideAUnitVector, yPos);
            }
            else
            {
                // Axis (1,0,0): the dot is 0, so xPos = (1,0,0)×(0,0,1) = (0,−1,0) and yPos =
                // (0,−1,0)×(1,0,0) = (0,0,1).
                xPos = Vector3f.Cross(sideAUnitVector, unitVectorToXDown);
                yPos = Vector3f.Cross(xPos, sideAUnitVector);
            }

            // The first cross product has length equal to the sine of the angle between the axis
            // and the reference vector. Normalising gives unit vectors before they go into the
            // matrix.
            xPos.Normalise();
            yPos.Normalise();

            Matrix34f matrix = new Matrix34f(xPos, sideAUnitVector, yPos, centre);

            Vector3f com = new Vector3f(0.0f, 0.0f, 0.0f);
            string[] materials = { orphanedCapsule.Material };
            // The length passed on is the distance between the two end points. The radius comes
            // from the orphaned capsule.
            LORVIVIO.Bounds.Capsule capsule = new LORVIVIO.Bounds.Capsule(length, orphanedCapsule.Radius, com, materials);
            return new CompositeChild(orphanedCapsule.CollisionType, capsule, matrix);
        }

        /// <summary>
        /// Builds the orientation and centre exactly as ToCompositeChildCapsule does, with the
        /// cylinder axis from Vert0 to Vert1 as the matrix's second vector.
        /// </summary>
        internal static CompositeChild ToCompositeChildCylinder(Cylinder orphanedCylinder)
        {
            Vector3f sideAVec = orphanedCylinder.Vert1.Position - orphanedCylinder.Vert0.Position;
            float length = (float)sideAVec.Magnitude();
            Vector3f centre = orphanedCylinder.Vert0.Position + (sideAVec * 0.5f);

            Vector3f unitVectorToZDown = new Vector3f(1.0f, 0.0f, 0.0f);
            Vector3f unitVectorToXDown = new Vector3f(0.0f, 0.0f, 1.0f);
            Vector3f xPos;
            Vector3f yPos;

            Vector3f sideAUnitVector = Vector3f.Normalise(sideAVec);
            float direction = Vector3f.Dot(sideAUnitVector, unitVectorToXDown);

            if (direction < -0.7071f || direction > 0.7071)
            {
                yPos = Vector3f.Cross(unitVectorToZDown, sideAUnitVector);
                xPos = Vector3f.Cross(sideAUnitVector, yPos);
            }
            else
            {
                xPos = Vector3f.Cross(sideAUnitVector, unitVectorToXDown);
                yPos = Vector3f.Cross(xPos, sideAUnitVector);
            }

            xPos.Normalise();
            yPos.Normalise();

            Matrix34f matrix = new Matrix34f(xPos, sideAUnitVector, yPos, centre);

            Vector3f com = new Vector3f(0.0f, 0.0f, 0.0f);
            string[] materials = { orphanedCylinder.Material };
            // Unlike the capsule, the cylinder bound also takes
            // PhysicsConstants.ConvexDistanceMargin as its first argument, ahead of the length and
            // radius.
            LORVIVIO.Bounds.Cylinder cylinder = new LORVIVIO.Bounds.Cylinder(PhysicsConstants.ConvexDistanceMargin, length, orphanedCylinder.Radius, com, materials);
            return new CompositeChild(orphanedCylinder.CollisionType, cylinder, matrix);
        }

        /// <summary>
        /// A sphere needs no orientation. The bound sits at the origin with the orphaned radius,
        /// and the matrix has unit X, Y and Z axes with its translation set to the centre vertex.
        /// </summary>
        internal static CompositeChild ToCompositeChildSphere(Sphere orphanedSphere)
        {
            Vector3f zeroVec = new Vector3f(0.0f, 0.0f, 0.0f);
            string[] materials = { orphanedSphere.Material };

            LORVIVIO.Bounds.Sphere asSphere = new LORVIVIO.Bounds.Sphere(orphanedSphere.Radius, zeroVec, materials);
            Matrix34f matrix = new Matrix34f(new Vector3f(1.0f, 0.0f, 0.0f), new Vector3f(0.0f, 1.0f, 0.0f), new Vector3f(0.0f, 0.0f, 1.0f), orphanedSphere.Vert0.Position);
            return new CompositeChild(orphanedSphere.CollisionType, asSphere, matrix);
        }

        /// <summary>
        /// Puts the triangles into one BVHBuilder for each collision type. Each builder is created
        /// with the NumPerVertAttribs of the first triangle seen with that type, and triangles are
        /// appended in input order. Each builder then yields one geometry child with a
        /// default-constructed Matrix34f. The input is enumerated once, up front, and empty input
        /// gives an empty list.
        /// </summary>
        internal static IEnumerable<CompositeChild> ToCompositeChildGeometries(IEnumerable<Triangle> orphanedTriangles)
        {
            Dictionary<BNDFile.CollisionType, BVHBuilder.BVHBuilder> typeBuilders = new Dictionary<BNDFile.CollisionType, BVHBuilder.BVHBuilder>();
            foreach (Triangle tri in orphanedTriangles)
            {
                if (!typeBuilders.ContainsKey(tri.CollisionType))
                {
                    typeBuilders.Add(tri.CollisionType, new BVHBuilder.BVHBuilder(tri.NumPerVertAttribs));
                }
                typeBuilders[tri.CollisionType].Append(tri);
            }

            List<CompositeChild> geometryList = new List<CompositeChild>();
            foreach (KeyValuePair<BNDFile.CollisionType, BVHBuilder.BVHBuilder> builder in typeBuilders)
            {
                geometryList.Add(new CompositeChild(builder.Key, builder.Value.ToGeometry(), new Matrix34f()));
            }
            return geometryList;
        }
    }
}
