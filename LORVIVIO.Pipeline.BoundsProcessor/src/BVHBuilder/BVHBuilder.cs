using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Bounds;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.ManagedRage;
using LORVIVIO.Pipeline.BoundsProcessor.OrphanedData;

namespace LORVIVIO.Pipeline.BoundsProcessor.BVHBuilder
{
    /// <summary>
    /// Collects collision primitives into shared vertex, material and colour lists, then optimises
    /// and emits them as one BVH or Geometry. Each primitive gets its own material on append;
    /// duplicates are merged later.
    /// </summary>
    internal class BVHBuilder
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        internal BVHBuilder(uint numPerVertAttribs)
        {
            // Vertices of all primitives are stored flat; primitives refer to them by index into
            // this list, so every removal here must be mirrored in the primitives.
            verts_ = new List<VertexData>();
            margin_ = defaultMargin_;
            materials_ = new List<BVHMaterial>();
            materialColours_ = new List<Vector4i>();
            primitives_ = new List<BVHPrimitive>();
            readEdgeNormals_ = defaultReadEdgeNormals_;
            secondSurfaceDisplacements_ = new List<float>();
            secondSurfaceMaxHeight_ = defaultSecondSurfaceMaxHeight_;
            shrunkVerts_ = new List<Vector3f>();
            estimatedSize_ = 0;
            numPerVertAttribs_ = numPerVertAttribs;
        }
        #endregion // Constructors

        #region Properties
        internal int NumPrimitives
        {
            get { return primitives_.Count; }
        }

        internal int EstimatedSize
        {
            get { return estimatedSize_; }
        }
        #endregion // Properties

        #region Controller Methods
        /// <summary>
        /// Appends a primitive to the builder.
        /// </summary>
        internal void Append(Primitive orphanedPrimitive)
        {
            // Running total of the estimate from each appended primitive; the optimisation passes
            // never reduce it.
            estimatedSize_ += orphanedPrimitive.EstimatedSize;

            // Material IDs match positions in materials_ at append time, so the first primitive
            // gets 0, the second 1, and so on.
            uint newMaterialID = (uint)materials_.Count;
            BVHMaterial material = new BVHMaterial(orphanedPrimitive.Material);
            materials_.Add(material);

            if (orphanedPrimitive.MaterialColour != null)
            {
                // Palette indices are one-based so that 0 can mean "no colour"; the first coloured
                // material gets 1, pointing at materialColours_[0].
                material.PaletteIndex = materialColours_.Count + 1;
                materialColours_.Add(orphanedPrimitive.MaterialColour);
            }

            if (orphanedPrimitive.SecondSurfaceDisplacements != null)
            {
                // One displacement is appended per triangle corner, so the list stays parallel to
                // verts_ only while every primitive carrying displacements adds exactly three
                // vertices.
                secondSurfaceDisplacements_.Add(orphanedPrimitive.SecondSurfaceDisplacements[0]);
                secondSurfaceDisplacements_.Add(orphanedPrimitive.SecondSurfaceDisplacements[1]);
                secondSurfaceDisplacements_.Add(orphanedPrimitive.SecondSurfaceDisplacements[2]);
            }

            if (orphanedPrimitive.ShrunkVerts != null)
            {
                shrunkVerts_.Add(orphanedPrimitive.ShrunkVerts[0]);
                shrunkVerts_.Add(orphanedPrimitive.ShrunkVerts[1]);
                shrunkVerts_.Add(orphanedPrimitive.ShrunkVerts[2]);
            }

            // Each shape appends its points at the end of verts_ and records indices starting at
            // baseIndex, e.g. a box appended when verts_ has 6 entries uses 6, 7, 8 and 9.
            if (orphanedPrimitive is OrphanedData.Triangle)
            {
                OrphanedData.Triangle orphanedTri = (OrphanedData.Triangle)orphanedPrimitive;
                int baseIndex = verts_.Count;
                verts_.Add(orphanedTri.Vert0);
                verts_.Add(orphanedTri.Vert1);
                verts_.Add(orphanedTri.Vert2);

                primitives_.Add(new BVHTriangle(baseIndex, baseIndex + 1, baseIndex + 2, (int)newMaterialID));
            }
            else if (orphanedPrimitive is OrphanedData.Box)
            {
                OrphanedData.Box orphanedBox = (OrphanedData.Box)orphanedPrimitive;
                int baseIndex = verts_.Count;
                verts_.Add(orphanedBox.Vert0);
                verts_.Add(orphanedBox.Vert1);
                verts_.Add(orphanedBox.Vert2);
                verts_.Add(orphanedBox.Vert3);

                primitives_.Add(new BVHBox(baseIndex, baseIndex + 1, baseIndex + 2, baseIndex + 3, (int)newMaterialID));
            }
            else if (orphanedPrimitive is OrphanedData.Capsule)
            {
                OrphanedData.Capsule orphanedCapsule = (OrphanedData.Capsule)orphanedPrimitive;
                int baseIndex = verts_.Count;
                verts_.Add(orphanedCapsule.Vert0);
                verts_.Add(orphanedCapsule.Vert1);

                primitives_.Add(new BVHCapsule(baseIndex, baseIndex + 1, orphanedCapsule.Radius, (int)newMaterialID));
            }
            else if (orphanedPrimitive is OrphanedData.Cylinder)
            {
                OrphanedData.Cylinder orphanedCylinder = (OrphanedData.Cylinder)orphanedPrimitive;
                int baseIndex = verts_.Count;
                verts_.Add(orphanedCylinder.Vert0);
                verts_.Add(orphanedCylinder.Vert1);

                primitives_.Add(new BVHCylinder(baseIndex, baseIndex + 1, orphanedCylinder.Radius, (int)newMaterialID));
            }
            else if (orphanedPrimitive is OrphanedData.Quad)
            {
                OrphanedData.Quad orphanedQuad = (OrphanedData.Quad)orphanedPrimitive;
                int baseIndex = verts_.Count;
                verts_.Add(orphanedQuad.Vert0);
                verts_.Add(orphanedQuad.Vert1);
                verts_.Add(orphanedQuad.Vert2);
                verts_.Add(orphanedQuad.Vert3);

                primitives_.Add(new BVHQuad(baseIndex, baseIndex + 1, baseIndex + 2, baseIndex + 3, (int)newMaterialID));
            }
            else if (orphanedPrimitive is OrphanedData.Sphere)
            {
                OrphanedData.Sphere orphanedSphere = (OrphanedData.Sphere)orphanedPrimitive;
                int baseIndex = verts_.Count;
                verts_.Add(orphanedSphere.Vert0);

                primitives_.Add(new BVHSphere(baseIndex, orphanedSphere.Radius, (int)newMaterialID));
            }
            else
            {
                // Any Primitive subtype without a branch here is rejected rather than silently
                // dropped.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Appends a collection of primitives to the builder.
        /// </summary>
        internal void AppendRange(IEnumerable<Primitive> orphanedPrimitives)
        {
            foreach (Primitive orphanedPrimitive in orphanedPrimitives)
            {
                this.Append(orphanedPrimitive);
            }
        }

        /// <summary>
        /// Converts the bvh under construction to RAGE format and returns 
        /// it.
        /// </summary>
        internal BVH ToBVH()
        {
            // The order matters: welding must come before the degenerate check, which compares
            // vertex indices, and the degenerate and unused-vertex passes must finish before the
            // centre is taken from the remaining vertices. Colours are merged before materials
            // because material equality compares PaletteIndex.
            this.WeldVertices(Config.TheConfig.Options.VertexWeldTolerance);
            this.RemoveDegeneratePrimitives();
            this.RemoveUnreferencedVertices();
            this.MergeMaterialColours();
            this.MergeMaterials();

            // Need to make sure to calcualte this last because some 
            // primitives (boxes with negative dimensions) would result in
            // an incorrect cog value 
            Vector3f cog = this.CalculateCOG();

            BVH bvh = new BVH(
                verts_.ToArray(),
                numPerVertAttribs_,
                cog,
                margin_,
                materials_.Select(mat => mat.ToString()).ToArray(),
                materialColours_.ToArray(),
                primitives_.ToArray(),
                readEdgeNormals_,
                secondSurfaceDisplacements_.ToArray(),
                secondSurfaceMaxHeight_,
                shrunkVerts_.ToArray());

            return bvh;
        }

        /// <summary>
        /// Converts the bvh under construction to a geometry and returns it.
        /// </summary>
        internal Geometry ToGeometry()
        {
            // Conversion requires every primitive to be a triangle; the check runs before the
            // optimisation passes so a rejected builder is left unmodified.
            if (primitives_.OfType<BVHTriangle>().Count() != primitives_.Count)
            {
                throw new InvalidOperationException("Cannot convert to Geometry if the builder contains non-triangle primitives");
            }

            this.WeldVertices(Config.TheConfig.Options.VertexWeldTolerance);
            this.RemoveDegeneratePrimitives();
            this.RemoveUnreferencedVertices();
            this.MergeMaterialColours();
            this.MergeMaterials();

            // Need to make sure to calcualte this last because some 
            // primitives (boxes with negative dimensions) would result in
            // an incorrect cog value 
            Vector3f cog = this.CalculateCOG();

            Geometry geometry = new Geometry(
                verts_.ToArray(),
                numPerVertAttribs_,
                cog,
                margin_,
                materials_.Select(mat => mat.ToString()).ToArray(),
                materialColours_.ToArray(),
                primitives_.ToArray(),
                readEdgeNormals_,
                secondSurfaceDisplacements_.ToArray(),
                secondSurfaceMaxHeight_,
                shrunkVerts_.ToArray());

            return geometry;
        }
        #endregion // Controller Methods

        #region Private Methods

        #region Optimizations
        /// <summary>
        /// These passes mutate the builder, so calling ToBVH or ToGeometry twice runs them again on
        /// already-optimised data.
        /// </summary>
        private void WeldVertices(float tolerance)
        {
            // We need this stage to be aware of the second surface displacements otherwise
            // the associated vertex weighting will be lost
            if (secondSurfaceDisplacements_.Count == 0)
            {
                this.WeldVerticesIgnoreSecondSurface(tolerance);
            }
            else
            {
                this.WeldVerticesWithSecondSurface(tolerance);
            }
        }

        private void WeldVerticesIgnoreSecondSurface(float tolerance)
        {
            // O(n²) pairwise scan. A removed vertex is not followed by an increment, because the
            // next candidate has shifted into innerIdx. Welding is per axis with a strict
            // less-than, so points exactly tolerance apart on one axis stay separate.
            for (int outerIdx = 0; outerIdx < verts_.Count - 1; ++outerIdx)
            {
                int innerIdx = outerIdx + 1;
                while (innerIdx < verts_.Count)
                {
                    // Compare the world space position vector for approximate equality
                    if ((Math.Abs(verts_[outerIdx].Position.X - verts_[innerIdx].Position.X) < tolerance) &&
                        (Math.Abs(verts_[outerIdx].Position.Y - verts_[innerIdx].Position.Y) < tolerance) &&
                        (Math.Abs(verts_[outerIdx].Position.Z - verts_[innerIdx].Position.Z) < tolerance))
                    {
                        // Remove the duplicate vertex
                        verts_.RemoveAt(innerIdx);
                        if (shrunkVerts_.Count > 0)
                        {
                            shrunkVerts_.RemoveAt(innerIdx);
                        }

                        // Update the affected primitives
                        // Each one keeps references to vertices as indexes to the
                        // primitive's vertex list
                        for (int primIdx = 0; (primIdx < primitives_.Count); ++primIdx)
                        {
                            // Each primitive must redirect uses of innerIdx to outerIdx and shift
                            // higher indices down by one to match the removal.
                            primitives_[primIdx].VertHasBeenCombined(innerIdx, outerIdx);
                        }
                    }
                    else
                    {
                        ++innerIdx;
                    }
                }
            }
        }

        private void WeldVerticesWithSecondSurface(float tolerance)
        {
            for (int outerIdx = 0; outerIdx < verts_.Count - 1; ++outerIdx)
            {
                int innerIdx = outerIdx + 1;
                while (innerIdx < verts_.Count)
                {
                    // Compare the world space position vector for approximate equality
                    if ((Math.Abs(verts_[outerIdx].Position.X - verts_[innerIdx].Position.X) < tolerance) &&
                        (Math.Abs(verts_[outerIdx].Position.Y - verts_[innerIdx].Position.Y) < tolerance) &&
                        (Math.Abs(verts_[outerIdx].Position.Z - verts_[innerIdx].Position.Z) < tolerance) &&
                        (Math.Abs(secondSurfaceDisplacements_[outerIdx] - secondSurfaceDisplacements_[innerIdx]) < tolerance))
                    {
                        // Remove the duplicate vertex
                        verts_.RemoveAt(innerIdx);

                        // Remove the second surface displacement as well, this prevents BVHCache from resizing it's 
                        //  -- array for second surface buffer only which would be shorter than the main vertex buffer.
                        //  -- This in-turn causes rageCompiler to choke later on.
                        secondSurfaceDisplacements_.RemoveAt(innerIdx);
                        if (shrunkVerts_.Count > 0)
                        {
                            shrunkVerts_.RemoveAt(innerIdx);
                        }

                        // Update the affected primitives
                        // Each one keeps references to vertices as indexes to the
                        // primitive's vertex list
                        for (int primIdx = 0; (primIdx < primitives_.Count); ++primIdx)
                        {
                            primitives_[primIdx].VertHasBeenCombined(innerIdx, outerIdx);
                        }
                    }
                    else
                    {
                        ++innerIdx;
                    }
                }
            }
        }
        #endregion

        #region Material merging/reduction
        /// <summary>
        /// Creates a palette of allowable colours by octree quantisation then changes the colour of
        ///  each primitive to the closest in the new palette.  Once this is completre
        ///  it goes back through the primitives to see if any now use the same 
        ///  materials and merges them.
        /// </summary>
        private void MergeMaterialColours()
        {
            // Nothing to palettise when no primitive supplied a colour.
            if (materialColours_.Count == 0)
            {
                return;
            }

            ColourRGB[] colourPixels = new ColourRGB[materialColours_.Count];

            // Quantisation doesn't support negative components so we take a temporary copy
            for (int i = 0; i < materialColours_.Count; ++i)
            {
                Vector4i rgba = materialColours_[i];
                colourPixels[i] = new ColourRGB(rgba.X, rgba.Y, rgba.Z);
            }

            // Build a smaller palette using octree quantisation
            ColourQuantiser quantiser = new ColourQuantiser();
            quantiser.BuildOctree(colourPixels);
            // Reduction stops as soon as the leaf count is at or below the limit; the resulting
            // palette can be smaller than the limit but never larger.
            quantiser.ReduceTreeToSpecifiedLeafCount(Config.TheConfig.Options.MaxMaterialColourPaletteSize);

            ColourRGB[] paletteTable = quantiser.CollapseToPaletteTable();

            for (int colourIndex = 0; colourIndex < materialColours_.Count; ++colourIndex)
            {
                // Change each colour in our list to the nearest colour in the new palette
                int paletteIndex = quantiser.GetClosestPaletteIndex(quantiser.RootNode, colourPixels[colourIndex]);
                ColourRGB paletteColour = paletteTable[paletteIndex];

                // Palettise materials (used for water + river helpers)
                materialColours_[colourIndex].X = (int)paletteColour.Red;
                materialColours_[colourIndex].Y = (int)paletteColour.Green;
                materialColours_[colourIndex].Z = (int)paletteColour.Blue; 
            }

            // See if we reduced any colours to be the same and if so merge the material that references them
            for (int outerIndex = 0; outerIndex < materialColours_.Count - 1; ++outerIndex)
            {
                int innerIndex = outerIndex + 1;
                while (innerIndex < materialColours_.Count)
                {
                    if (ColoursAreEqual(materialColours_[outerIndex], materialColours_[innerIndex]))
                    {
                        // Update and remove the material colour list and the material indexes referencing them
                        CombineMaterialColours(outerIndex, innerIndex);
                    }
                    else
                    {
                        ++innerIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Are the colour components of colourA and colourB the same?
        /// </summary>
        private bool ColoursAreEqual(Vector4i colourA, Vector4i colourB)
        {
            // W also takes part in the comparison even though quantisation only rewrote X, Y and
            // Z.
            return colourA.X == colourB.X && colourA.Y == colourB.Y && colourA.Z == colourB.Z && colourA.W == colourB.W;
        }

        /// <summary>
        /// Combines two material colours and updates the material references
        /// </summary>
        private void CombineMaterialColours(int materialColourIndexA, int materialColourIndexB)
        {
            // Remove the duplicate material colour from the list
            materialColours_.RemoveAt(materialColourIndexB);

            // Loop over materials using palettised colours and update the material to the chosen index
            // if it matches the index we're deleting.  If it has an index greater than the one we're 
            // deleting it needs to be shifted down by 1 because we've removed one from the list.
            for (int matIdx = 0; matIdx < materials_.Count; ++matIdx)
            {
                // Zero marks a material without a colour, so it is skipped.
                if (materials_[matIdx].PaletteIndex > 0)
                {
                    // Removing list entry B alters one-based index B+1: materials pointing at it
                    // move to A+1, and later ones drop by one, e.g. removing entry 2 turns index 5
                    // into 4.
                    if (materials_[matIdx].PaletteIndex == materialColourIndexB+1)
                    {
                        materials_[matIdx].PaletteIndex = materialColourIndexA+1;
                    }
                    else if (materials_[matIdx].PaletteIndex > materialColourIndexB+1)
                    {
                        materials_[matIdx].PaletteIndex -= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Loops over materials to find those that are identical and combines them.
        /// </summary>
        private void MergeMaterials()
        {
            for (int outerIndex = 0; outerIndex < materials_.Count - 1; ++outerIndex)
            {
                int innerIndex = outerIndex + 1;
                while (innerIndex < materials_.Count)
                {
                    if (MaterialsAreIdenticalIgnoringID(outerIndex, innerIndex))
                    {
                        // Remove all but one and update all links
                        CombineMaterials(outerIndex, innerIndex);
                    }
                    else
                    {
                        ++innerIndex;
                    }
                }
            }

            // Over the limit is only logged, not thrown; the BVH is still produced.
            if (materials_.Count > maxNumMaterials_)
            {
                Log.Log__Error("There are {0} bound materials in a BVH after material merge.  The limit is {1}.  Reduce bound material complexity.", materials_.Count, maxNumMaterials_);
            }
        }

        /// <summary>
        /// Checks all properties in the materials are the same, even if the id from materialsCooked_ is different
        /// </summary>
        private bool MaterialsAreIdenticalIgnoringID(int materialIndexA, int materialIndexB)
        {
            return (materials_[materialIndexA].Name == materials_[materialIndexB].Name &&
                materials_[materialIndexA].ProceduralModifier == materials_[materialIndexB].ProceduralModifier &&
                materials_[materialIndexA].RoomID == materials_[materialIndexB].RoomID &&
                materials_[materialIndexA].PedPopulation == materials_[materialIndexB].PedPopulation &&
                materials_[materialIndexA].Flags == materials_[materialIndexB].Flags &&
                materials_[materialIndexA].PaletteIndex == materials_[materialIndexB].PaletteIndex);
        }

        /// <summary>
        /// Removes duplicate materials from materialCooked_ and updates all primitives
        /// to use the new id.
        /// </summary>
        private void CombineMaterials(int materialIndexA, int materialIndexB)
        {
            // Remove all but one material from the list and update all links to it
            materials_.RemoveAt(materialIndexB);

            for (int primIdx = 0; (primIdx < primitives_.Count); ++primIdx)
            {
                // Primitives using B switch to A, and higher material IDs shift down to follow the
                // removal.
                primitives_[primIdx].MaterialHasBeenCombined(materialIndexB, materialIndexA);
            }
        }
        #endregion

        #region Degenerate Primitives
        private void RemoveDegeneratePrimitives()
        {
            // Only triangles can be degenerate
            int primIdx = 0;
            while (primIdx < primitives_.Count)
            {
                // Only triangles are checked; other shapes pass through unchanged.
                if (primitives_[primIdx] is BVHTriangle && this.IsTriangleDegenerate((BVHTriangle)primitives_[primIdx]))
                {
                    primitives_.RemoveAt(primIdx);
                }
                else
                {
                    ++primIdx;
                }
            }
        }

        /// <summary>
        /// Checks for collinear vertices and checks verts are indeed unique.  This is a re-implementation of
        ///  IsDegenerate from rage::phBoundTriangle and doesn't check for duplicate edges.
        /// </summary>
        private bool IsTriangleDegenerate(BVHTriangle triangle)
        {
            // Check indexes aren't pointing to the same vertex
            if ((triangle.Index0 == triangle.Index1) ||
                (triangle.Index0 == triangle.Index2) ||
                (triangle.Index1 == triangle.Index2))
            {
                return true;
            }

            // Check for colinearity
            if (this.IsTriangleColinearByAngle(triangle, Config.TheConfig.Options.ColinearTriangleTolerance))
            {
                return true;
            }

            return false;
        }

        /// <returns>True if the three verts are colinear, or at least one of their inner angles is less than tol; otherwise false.</returns>
        private bool IsTriangleColinearByAngle(BVHTriangle triangle, float tolerance)
        {
            Vector3f v0 = (verts_[triangle.Index0].Position);
            Vector3f v1 = (verts_[triangle.Index1].Position);
            Vector3f v2 = (verts_[triangle.Index2].Position);

            // The angle at v1 between edges 0→1 and 1→2 is tested, a small angle meaning the
            // points continue nearly straight, along with the inner angles at v0 and v2. A
            // zero-length edge would normalise a zero vector.
            Vector3f dir01 = v1 - v0;
            dir01.Normalise();

            Vector3f dir12 = v2 - v1;
            dir12.Normalise();

            // Check if we have any zero length areas
            float dot = Vector3f.Dot(dir01, dir12);
            // Clamped because rounding can push the dot product just outside [-1, 1], where Acos
            // returns NaN and the comparison would be false.
            float clampedDot = Math.Max(-1.0f, (float)dot);
            clampedDot = Math.Min(1.0f, (float)clampedDot);
            float ang = (float)Math.Acos((float)clampedDot);

            Vector3f dir02 = v2 - v0;
            dir02.Normalise();

            // Check if triangle is colinear or has a tiny inner angle at v0 or v2
            return (ang < tolerance) ||
                (ClampedAngle(dir01, dir02) < tolerance) ||
                (ClampedAngle(dir02, dir12) < tolerance);
        }

        private static float ClampedAngle(Vector3f a, Vector3f b)
        {
            float dot = Vector3f.Dot(a, b);
            return (float)Math.Acos(Math.Min(1.0f, Math.Max(-1.0f, (float)dot)));
        }
        #endregion

        #region Invalid Vertex Removal
        private void RemoveUnreferencedVertices()
        {
            bool[] vertUsed = new bool[this.verts_.Count];

            // Build a list marking unused verts
            foreach (BVHPrimitive currentPrimitive in this.primitives_)
            {
                // Every index used by a remaining primitive marks its vertex as kept.
                foreach (Int32 vertIdx in currentPrimitive.GetVertexIndices())
                {
                    vertUsed[vertIdx] = true;
                }
            }

            // Then process the lits removing verts that have been marked
            {
                List<int> vertsToDeleteIdx = new List<int>();

                // Build an array of vertices to delete, keeping track
                // of the number of deletions
                for (int vertIdx = 0; (vertIdx < this.verts_.Count); ++vertIdx)
                {
                    if (vertUsed[vertIdx] == false)
                    {
                        // Stores each index already reduced by the earlier deletions, so deleting
                        // the entries in order hits the right element, e.g. unused 2 and 5 are
                        // stored as 2 and 4.
                        vertsToDeleteIdx.Add(vertIdx - vertsToDeleteIdx.Count);
                    }
                }

                // Go through our delete list, deleting the vertices and
                // updating the primitives
                foreach (int delVert in vertsToDeleteIdx)
                {
                    this.verts_.RemoveAt(delVert);
                    // Displacements are kept parallel to verts_ whenever any exist.
                    if (secondSurfaceDisplacements_.Count > 0)
                    {
                        secondSurfaceDisplacements_.RemoveAt(delVert);
                    }
                    if (shrunkVerts_.Count > 0)
                    {
                        shrunkVerts_.RemoveAt(delVert);
                    }

                    foreach (BVHPrimitive currentPrimitive in this.primitives_)
                    {
                        // Passing the same index for both ends only shifts higher indices down; no
                        // primitive references the removed vertex.
                        currentPrimitive.VertHasBeenCombined(delVert, delVert);
                    }
                }
            }
        }
        #endregion

        #region Fix COG
        /// <summary>
        /// Corrects for any primitives that aren't axially alligned. The COG is
        /// defined as the bounding box of the bounds in local space. This means
        /// a bound that isn't axially alligned can't use Max vec * 0.5f, it
        /// needs to use the bounding box of its verts and thats why this function
        /// is so long.
        /// </summary>
        private Vector3f CalculateCOG()
        {
            // With no vertices the extents stay MaxValue/MinValue and the centre is not
            // meaningful.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float minZ = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            float maxZ = float.MinValue;

            // Create our cog from verts extents
            foreach (VertexData vert in verts_)
            {
                if (vert.Position.X < minX) minX = vert.Position.X;
                if (vert.Position.Y < minY) minY = vert.Position.Y;
                if (vert.Position.Z < minZ) minZ = vert.Position.Z;
                if (vert.Position.X > maxX) maxX = vert.Position.X;
                if (vert.Position.Y > maxY) maxY = vert.Position.Y;
                if (vert.Position.Z > maxZ) maxZ = vert.Position.Z;
            }

            BoundingBox3f verticesExtents = new BoundingBox3f(new Vector3f(minX, minY, minZ), new Vector3f(maxX, maxY, maxZ));
            // The centre is the middle of the axis-aligned extents, not an average, e.g. X from -2
            // to 6 gives 2.
            return (verticesExtents.Centre());
        }

        #endregion

        #endregion

        #region Private Constants
        private static readonly float defaultMargin_ = PhysicsConstants.ConcaveDistanceMargin;

        private static readonly uint defaultReadEdgeNormals_ = 1;

        private static readonly float defaultSecondSurfaceMaxHeight_ = 1.0f;

        private static readonly int maxNumMaterials_ = 255;
        #endregion // Private Constants

        #region Private Members
        private List<VertexData> verts_;
        private uint numPerVertAttribs_;
        private float margin_;
        private List<BVHMaterial> materials_;
        private List<Vector4i> materialColours_;
        private List<BVHPrimitive> primitives_;
        private uint readEdgeNormals_;
        private List<float> secondSurfaceDisplacements_;
        private float secondSurfaceMaxHeight_;
        private List<Vector3f> shrunkVerts_;
        private int estimatedSize_;
        #endregion // Private Members
    } // BVHBuilder
}
