/*
 * Builds a spatial tree of bounds primitives over the XY plane and turns its leaves into collision
 * composites. A node is either a leaf holding a primitive list or a split node holding a grid of
 * child nodes keyed by integer cell index, and primitives_ being null is what marks the split
 * state. Primitives are added to a leaf, which can be cut into a grid sized by a physical XY
 * limit, halved again while its estimated size exceeds a budget, and then have small sibling
 * leaves folded into nearby ones. AddPrimitive and SplitOnPhysicalXYLimit accept only leaves, and
 * the per-leaf methods (ToComposite, CheckForSlimBoxes, CorrectSkewedBoxes, RemapCollisionTypes)
 * read primitives_ directly, so they need leaves such as those returned by GetAllLeafNodes. A
 * collision type mapping read from XML is cached in a static field shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.BoundsProcessor.BVHBuilder;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    /// <summary>
    /// Collection of bounds primitives.
    /// </summary>
    internal class PrimitiveCollection
    {
        /// <summary>
        /// Shared by all instances and filled lazily on the first RemapCollisionTypes call; it
        /// stays null until then.
        /// </summary>
        private static Dictionary<string, string> collisionTypeMap_ = null;
        /// <summary>
        /// Non-null exactly while this node is a leaf; splitting sets it to null after its
        /// primitives move into children.
        /// </summary>
        private List<Primitive> primitives_;
        /// <summary>
        /// Null until this node is split; keys are grid cell indices, and only cells that received
        /// at least one primitive get an entry.
        /// </summary>
        private Dictionary<Vector2i, PrimitiveCollection> childPrimitiveCollectionMap_;

        //Member functions

        internal PrimitiveCollection()
        {
            // A new collection starts as an empty leaf.
            this.primitives_ = new List<Primitive>();
            this.childPrimitiveCollectionMap_ = null;
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();

            // Split nodes print one line per child, prefixed with its cell key and recursing into
            // that child's text.
            if (!this.IsLeaf)
            {
                foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
                {
                    output.AppendFormat("[{0},{1}]: ", pair.Key.X, pair.Key.Y);
                    output.Append(pair.Value.ToString());
                    output.AppendLine();
                }
            }
            else
            {
                // Leaves print only their primitive count and the width and height of their
                // combined XY extent.
                BoundingBox2f boundsXY = MeasureBoundsXY();
                output.AppendFormat("{0} primitives spread across [{1},{2}]", this.primitives_.Count, boundsXY.Width, boundsXY.Height);
            }

            return output.ToString();
        }

        /// <summary>
        /// Is this section a leaf whose primitives are of the high detail collision type.
        /// </summary>
        internal bool IsHighDetail
        {
            get
            {
                // Judged from the first primitive only; an empty leaf or a split node returns
                // false.
                return (this.IsLeaf && this.primitives_.Count > 0 && this.primitives_[0].CollisionType == Bounds.BNDFile.CollisionType.Weapons);
            }
        }

        internal void DumpSpatialDistributionData(string pathname)
        {
            using (StreamWriter outputFile = File.CreateText(pathname))
            {
                // Needs a split node with at least one child, since Max throws on an empty key set
                // and a leaf has no child map.
                int maxKeyX = this.childPrimitiveCollectionMap_.Keys.Max(key => key.X);
                int maxKeyY = this.childPrimitiveCollectionMap_.Keys.Max(key => key.Y);

                // Writes one row per Y index and one column per X index, from 0 up to the largest
                // key. For example, keys (0,0) holding 5 primitives and (1,0) split further with
                // 12 give the row "5,12(B),", and a cell with no entry writes just ",".
                for (int y = 0; y <= maxKeyY; ++y)
                {
                    for (int x = 0; x <= maxKeyX; ++x)
                    {
                        Vector2i key = new Vector2i(x, y);

                        if (this.childPrimitiveCollectionMap_.ContainsKey(key))
                        {
                            outputFile.Write(this.childPrimitiveCollectionMap_[key].CountPrimitives());

                            if (this.childPrimitiveCollectionMap_[key].IsLeaf)
                            {
                                outputFile.Write(",");
                            }
                            else
                            {
                                outputFile.Write("(B),");
                            }
                        }
                        else
                        {
                            outputFile.Write(",");
                        }
                    }
                    outputFile.WriteLine();
                }
            }
        }

        internal PrimitiveCollection[] GetAllLeafNodes()
        {
            List<PrimitiveCollection> allLeafNodes = new List<PrimitiveCollection>();

            // Collection is depth first, in the child map's enumeration order.
            GetAllLeafNodesRecursive(allLeafNodes);

            return (allLeafNodes.ToArray());
        }

        internal void AddPrimitive(Primitive primitive)
        {
            // Once split, primitives belong to children, so adding here is refused.
            if (!this.IsLeaf)
            {
                throw new InvalidOperationException();
            }
            this.primitives_.Add(primitive);
        }

        internal void SplitOnPhysicalXYLimit(float maxSizeXYPerSection)
        {
            if (!this.IsLeaf)
            {
                throw new InvalidOperationException();
            }

            BoundingBox2f boundsXY = MeasureBoundsXY();
            // Yields a grid of roughly square cells; see CalculateDivisionsRequired for how the
            // counts are rounded.
            Vector2i divisionsRequired = CalculateDivisionsRequired(boundsXY, maxSizeXYPerSection);

            float sectionSizeX = (boundsXY.Max.X - boundsXY.Min.X) / divisionsRequired.X;
            float sectionSizeY = (boundsXY.Max.Y - boundsXY.Min.Y) / divisionsRequired.Y;

            Log.Log__Message("\tSplitting {0} primitives spanning {1}x{2} into {3}x{4} sub-sections of {5}x{6}",
                this.primitives_.Count, boundsXY.Width, boundsXY.Height, divisionsRequired.X, divisionsRequired.Y, sectionSizeX, sectionSizeY);

            // The grid starts at the minimum corner of the measured extent, so cell (0,0) covers
            // the lowest X and Y.
            Split(divisionsRequired.X, divisionsRequired.Y, boundsXY.Min.X, boundsXY.Min.Y, sectionSizeX, sectionSizeY);
        }

        internal void SplitOnPrimitiveCountLimitRecursive(int maxCompositeSize)
        {
            if (this.IsLeaf)
            {
                // The leaf's size is the sum of its primitives' EstimatedSize values.
                int compositeSize = GetEstimatedSizeAsComposite();
                if (compositeSize > maxCompositeSize)
                {
                    const int numDivisions = 2;

                    BoundingBox2f centreDistributionBounds = MeasureCentreDistributionBoundsXY();

                    // Padding each side by a little over the centre spread places the single
                    // internal boundary at the midpoint and keeps all centres inside the two
                    // cells. For centres spanning X 10 to 20, minX is -0.01, maxX is 30.01 and
                    // each half is 15.01 wide, so the boundary falls at 15.0.
                    const float paddingFactor = 1.001f;
                    float minX = (centreDistributionBounds.Min.X - (centreDistributionBounds.Width * paddingFactor));
                    float maxX = (centreDistributionBounds.Max.X + (centreDistributionBounds.Width * paddingFactor));
                    float minY = (centreDistributionBounds.Min.Y - (centreDistributionBounds.Height * paddingFactor));
                    float maxY = (centreDistributionBounds.Max.Y + (centreDistributionBounds.Height * paddingFactor));

                    float sectionSizeX = (maxX - minX) / (float)(numDivisions);
                    float sectionSizeY = (maxY - minY) / (float)(numDivisions);
                    // Centres that all coincide cannot be separated, so such a leaf is kept whole.
                    if (centreDistributionBounds.Width > 0.0f || centreDistributionBounds.Height > 0.0f)
                    {
                        Split(numDivisions, numDivisions, minX, minY, sectionSizeX, sectionSizeY);
                    }
                }
            }
            // Deliberately not an else: a leaf just split above is no longer a leaf, so the
            // recursion descends into its new children and keeps halving until each fits the
            // budget or its centres coincide.
            if (!this.IsLeaf)
            {
                foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
                {
                    pair.Value.SplitOnPrimitiveCountLimitRecursive(maxCompositeSize);
                }
            }
        }

        internal void MergeSmallSectionsWithLargerNeighbours()
        {
            if (this.IsLeaf)
            {
                // All operations on sections that contain smalller sections shoudl have been processed by now
                return;
            }

            // Keys of under-sized leaves for which no neighbour passed the size test; the query
            // excludes them so they are not retried.
            List<Vector2i> sectionsWithNoSuitableMergeTarget = new List<Vector2i>();

            // Look for sections that could be efficiently merged with a larger neighbour
            var underSizedSections = this.childPrimitiveCollectionMap_.Where(
                pair => pair.Value.IsLeaf && pair.Value.CountPrimitives() < Config.TheConfig.Options.MinimumPrimitiveCount && !sectionsWithNoSuitableMergeTarget.Contains(pair.Key)).OrderBy(
                pair => pair.Value.CountPrimitives());

            // We need at least 2 leafs for this merge operation to make sense
            while (underSizedSections.Count() > 0 && this.childPrimitiveCollectionMap_.Where(pair => pair.Value.IsLeaf).Count() >= 2)
            {
                // underSizedSections is a deferred query, so each pass re-evaluates it against the
                // current map and exclusion list and takes the leaf with the fewest primitives.
                // Every pass either removes one entry from the map or excludes one key, so the
                // loop ends, and it also stops once fewer than two leaves remain.
                KeyValuePair<Vector2i, PrimitiveCollection> underSizedSectionPair = underSizedSections.First();
                BoundingBox2f underSizedSectionBoundsXY = underSizedSectionPair.Value.MeasureBoundsXY();

                // We are guaranteed to have at least 2 sections at this point, one underSized and at least one other
                Vector2i nearestNeighbourKey = null;
                // The chosen target is the closest leaf by bounds-centre distance among those
                // whose combined extent with the small leaf stays within MaxBVHBoundsXY on both
                // axes.
                double nearestNeighbourDistance = Double.MaxValue;
                foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
                {
                    if (pair.Value.IsLeaf && underSizedSectionPair.Key != pair.Key)
                    {
                        BoundingBox2f potentialMergeTargetBoundsXY = pair.Value.MeasureBoundsXY();
                        BoundingBox2f combinedMergeBoundsXY = new BoundingBox2f();
                        combinedMergeBoundsXY.Expand(underSizedSectionBoundsXY);
                        combinedMergeBoundsXY.Expand(potentialMergeTargetBoundsXY);

                        // If we are increasing the overall size of the section by more than a certain amount then this is not good for the bounds pruning system so we won't support that
                        if (combinedMergeBoundsXY.Width <= Config.TheConfig.Options.MaxBVHBoundsXY && combinedMergeBoundsXY.Height <= Config.TheConfig.Options.MaxBVHBoundsXY)
                        {
                            // Centre rescans all primitives of each section on every access, so
                            // this comparison costs a full pass over both leaves.
                            double distance = (underSizedSectionPair.Value.Centre - pair.Value.Centre).Magnitude();
                            if (distance < nearestNeighbourDistance)
                            {
                                nearestNeighbourKey = pair.Key;
                                nearestNeighbourDistance = distance;
                            }
                        }
                    }
                }

                // The target may itself still be under-sized and can be picked on a later pass,
                // now with the merged primitives included.
                if (nearestNeighbourKey != null)
                {
                    this.childPrimitiveCollectionMap_[nearestNeighbourKey].MergeWith(underSizedSectionPair.Value);
                    this.childPrimitiveCollectionMap_.Remove(underSizedSectionPair.Key);
                }
                else
                {
                    // With no target that keeps the combined extent within the limit, the small
                    // leaf is left as it is.
                    sectionsWithNoSuitableMergeTarget.Add(underSizedSectionPair.Key);
                }
            }
            
            // Recursively merging small sections with larger neighbours
            foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
            {
                // Leaves at this level were handled by the loop above; only split children need
                // their own pass.
                if(!pair.Value.IsLeaf)
                {
                    pair.Value.MergeSmallSectionsWithLargerNeighbours();
                }
            }
        }

        /// <summary>
        /// Sizes the cell count on the shorter axis first, then reuses that cell length on the
        /// longer axis so cells stay near square. For 1000 by 300 with a limit of 250, the short
        /// axis gets (int)(1.2 + 0.5) = 1 division, the long axis (int)(1000 / 300 + 0.5) = 3,
        /// giving (3,1).
        /// </summary>
        private static Vector2i CalculateDivisionsRequired(BoundingBox2f boundsXY, float maxSizeXYPerSection)
        {
            float fullSizeX = boundsXY.Max.X - boundsXY.Min.X;
            float fullSizeY = boundsXY.Max.Y - boundsXY.Min.Y;
            
            float minSize = Math.Min(fullSizeX, fullSizeY);
            int minDivisionRequired = 1;
            if(minSize > maxSizeXYPerSection)
            {
                // Rounds to the nearest whole count rather than up, so a cell can end somewhat
                // larger than the limit, as with the 300-unit cells in the example above.
                minDivisionRequired = (int)((minSize / maxSizeXYPerSection) + 0.5f);
            }
            // When the short axis is within the limit it stays one cell, and its full length
            // becomes the cell size used on the long axis; for 600 by 100 with a limit of 250 this
            // gives (6,1) cells of 100 by 100.
            float minSectionSize = minSize / minDivisionRequired;

            float maxSize = Math.Max(fullSizeX, fullSizeY);
            int maxDivisionRequired = 1;
            if (maxSize > maxSizeXYPerSection)
            {
                maxDivisionRequired = (int)((maxSize / minSectionSize) + 0.5f);
            }

            // The larger count goes to whichever axis is longer; a square extent puts it on X.
            if (fullSizeX >= fullSizeY)
            {
                return (new Vector2i(maxDivisionRequired, minDivisionRequired));
            }
            else
            {
                return (new Vector2i(minDivisionRequired, maxDivisionRequired));
            }
        }

        /// <summary>
        /// Is this PrimitiveCollection instance a leaf node of the spatial distribution tree.
        /// </summary>
        private bool IsLeaf
        {
            get
            {
                // Leaf state is derived entirely from primitives_; the split methods null it to
                // turn a node into a split node.
                return (this.primitives_ != null);
            }
        }

        private Vector2f Centre
        {
            get
            {
                // Recomputed by a full bounds measurement on every access, not cached.
                return (MeasureBoundsXY().Centre());
            }
        }

        /// <summary>
        /// Split a collection into sub collections based on a static grid layout
        /// </summary>
        /// <param name="divisionsX"></param>
        /// <param name="divisionsY"></param>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="sectionSizeX"></param>
        /// <param name="sectionSizeY"></param>
        private void Split(int divisionsX, int divisionsY, float startX, float startY, float sectionSizeX, float sectionSizeY)
        {
            // A configuration flag picks the strategy for every split made through this method.
            if(Config.TheConfig.Options.ComplexMapCollisionSplitting)
            {
                SplitComplex(divisionsX, divisionsY, startX, startY, sectionSizeX, sectionSizeY);
            }
            else
            {
                SplitSimple(divisionsX, divisionsY, startX, startY, sectionSizeX, sectionSizeY);
            }
        }

        private void SplitComplex(int divisionsX, int divisionsY, float startX, float startY, float sectionSizeX, float sectionSizeY)
        {
            // Identify how we should divide geometry between then sections            
            List<float> divisionX = new List<float>();
            // Only the divisionsX - 1 internal boundaries are computed. Each starts at its regular
            // grid position, and FindBestSplit may move it through the ref argument, within a
            // range of one section size.
            for (int x = 1; x < divisionsX; ++x)
            {
                float avoidY = startX + (sectionSizeX * x);
                BestSplitFinder.FindBestSplit(this.primitives_, ref avoidY, Primitive.CardinalAxis.Y, sectionSizeX);
                divisionX.Add(avoidY);
            }
            List<float> divisionY = new List<float>();
            for (int y = 1; y < divisionsY; ++y)
            {
                float avoidX = startY + (sectionSizeY * y);
                BestSplitFinder.FindBestSplit(this.primitives_, ref avoidX, Primitive.CardinalAxis.X, sectionSizeY);
                divisionY.Add(avoidX);
            }

            // Move geometry into sections
            this.childPrimitiveCollectionMap_ = new Dictionary<Vector2i, PrimitiveCollection>();
            foreach (Primitive primitive in this.primitives_)
            {
                // Each primitive goes to the first section whose boundary is at or beyond its
                // centre, otherwise to the last section. With one boundary at 15.0, a centre at
                // 15.0 lands in column 0 and one at 15.1 in column 1.
                int sectionIndexX = divisionsX - 1;
                for (int x = 0; x < divisionX.Count && sectionIndexX != divisionsX; ++x)
                {
                    if (primitive.CentreXY.X <= divisionX[x])
                    {
                        sectionIndexX = x;
                        break;
                    }
                }
                int sectionIndexY = divisionsY - 1;
                for (int y = 0; y < divisionY.Count && sectionIndexY != divisionsY; ++y)
                {
                    if (primitive.CentreXY.Y <= divisionY[y])
                    {
                        sectionIndexY = y;
                        break;
                    }
                }

                // Cells are created on demand, so empty cells never appear in the map.
                Vector2i key = new Vector2i(sectionIndexX, sectionIndexY);
                if (!this.childPrimitiveCollectionMap_.ContainsKey(key))
                {
                    this.childPrimitiveCollectionMap_.Add(key, new PrimitiveCollection());
                }
                this.childPrimitiveCollectionMap_[key].AddPrimitive(primitive);
            }
            // Must come after the loop, which still reads primitives_; nulling it is what makes
            // this node a split node.
            this.primitives_ = null;
        }

        private void SplitSimple(int divisionsX, int divisionsY, float startX, float startY, float sectionSizeX, float sectionSizeY)
        {
            this.childPrimitiveCollectionMap_ = new Dictionary<Vector2i, PrimitiveCollection>();
            foreach (Primitive primitive in this.primitives_)
            {
                // The cell index is the offset from the grid start divided by the section size,
                // truncated by the int cast. With start 0 and size 100, a centre at 250 gives
                // index 2.
                float idX = (primitive.CentreXY.X - startX) / sectionSizeX;
                float idY = (primitive.CentreXY.Y - startY) / sectionSizeY;

                Vector2i key = new Vector2i((int)idX, (int)idY);
                if (!this.childPrimitiveCollectionMap_.ContainsKey(key))
                {
                    this.childPrimitiveCollectionMap_.Add(key, new PrimitiveCollection());
                }
                this.childPrimitiveCollectionMap_[key].AddPrimitive(primitive);
            }
            // The primitives now live only in the children, and this node reports itself as split
            // from here on.
            this.primitives_ = null;
        }

        private void MergeWith(PrimitiveCollection otherSection)
        {
            if (!this.IsLeaf || !otherSection.IsLeaf)
            {
                throw new InvalidOperationException("Cannot merge non-leaf sections");
            }
            // The other section keeps its own list unchanged; the caller removes it from the
            // parent map afterwards.
            this.primitives_.AddRange(otherSection.primitives_);
        }

        private void GetAllLeafNodesRecursive(ICollection<PrimitiveCollection> collection)
        {
            if (this.IsLeaf)
            {
                collection.Add(this);
                return;
            }

            foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
            {
                pair.Value.GetAllLeafNodesRecursive(collection);
            }
        }

        internal Composite ToComposite(IndexedBounds.SerialisationOptions serialisationOptions, int maxBVHDataSize)
        {
            // Only the BVH and discrete-primitive options are handled; any other value reaches the
            // ArgumentException below.
            if (serialisationOptions == IndexedBounds.SerialisationOptions.AsBVH)
            {
                if (Config.TheConfig.Options.ComplexMapCollisionSplitting)
                {
                    return ToCompositeOfBVHsComplex(maxBVHDataSize);
                }
                else
                {
                    return ToCompositeOfBVHsSimple(maxBVHDataSize);
                }
            }

            if (serialisationOptions == IndexedBounds.SerialisationOptions.AsDiscretePrimitives)
            {
                return ToCompositeOfDiscretePrimitives();
            }

            throw new ArgumentException(string.Format("Unrecognised serialisationOptions of {0}", serialisationOptions.ToString()), "serialisationOptions");
        }

        private Composite ToCompositeOfBVHsComplex(int maxBVHDataSize)
        {
            // All primitives of this leaf go to CompositeBuilder together with the per-BVH size
            // budget.
            CompositeBuilder compositeBuilder = new CompositeBuilder(maxBVHDataSize, this.primitives_);
            return (compositeBuilder.ToComposite());
        }

        private Composite ToCompositeOfBVHsSimple(int maxBVHDataSize)
        {
            List<CompositeChild> compositeChildren = new List<CompositeChild>();

            Dictionary<BVHGeometryType, BVHBuilder.BVHBuilder> bvhBuilders = new Dictionary<BVHGeometryType, BVHBuilder.BVHBuilder>();

            // first pass, split the primitives by type
            foreach (Primitive primitive in this.primitives_)
            {
                // Primitives are grouped by collision type, by whether material colours,
                // second-surface displacements and shrunk vertices are present, and by per-vertex
                // attribute count, so each BVH holds one layout.
                BVHGeometryType geometryType = new BVHGeometryType(primitive.CollisionType, (primitive.MaterialColour != null), (primitive.SecondSurfaceDisplacements != null), (primitive.ShrunkVerts != null), primitive.NumPerVertAttribs);

                if (!bvhBuilders.ContainsKey(geometryType))
                {
                    bvhBuilders.Add(geometryType, new BVHBuilder.BVHBuilder(primitive.NumPerVertAttribs));
                }

                BVHBuilder.BVHBuilder bvhBuilder = bvhBuilders[geometryType];
                bvhBuilder.Append(primitive);

                // When a group's builder reaches the size budget, it is emitted as a child and
                // dropped, so the next primitive of that group starts a fresh builder.
                if (bvhBuilder.EstimatedSize >= maxBVHDataSize)
                {
                    BVH bvh = bvhBuilder.ToBVH();
                    CompositeChild compositeChild = new CompositeChild(primitive.CollisionType, bvh, LORVIVIO.Base.Math.Matrix34f.Identity);
                    compositeChildren.Add(compositeChild);
                    bvhBuilders.Remove(geometryType);
                }
            }

            // Groups that never reached the budget are emitted here, each as one more child with
            // an identity transform.
            foreach (KeyValuePair<BVHGeometryType, BVHBuilder.BVHBuilder> kvPair in bvhBuilders)
            {
                BVH bvh = kvPair.Value.ToBVH();
                CompositeChild compositeChild = new CompositeChild(kvPair.Key.CollisionType, bvh, LORVIVIO.Base.Math.Matrix34f.Identity);
                compositeChildren.Add(compositeChild);
            }
            bvhBuilders.Clear();

            return (new Composite(compositeChildren.ToArray()));
        }

        private Composite ToCompositeOfDiscretePrimitives()
        {
            // Children are emitted in a fixed order: boxes, capsules, cylinders, spheres, then
            // triangle geometry.
            List<CompositeChild> children = new List<CompositeChild>();

            // Boxes
            foreach (Box box in this.primitives_.OfType<Box>())
            {
                children.Add(PrimitiveConverter.ToCompositeChildBox(box));
            }

            // Capsules
            foreach (Capsule capsule in this.primitives_.OfType<Capsule>())
            {
                children.Add(PrimitiveConverter.ToCompositeChildCapsule(capsule));
            }

            // Cylinders
            foreach (Cylinder cylinder in this.primitives_.OfType<Cylinder>())
            {
                children.Add(PrimitiveConverter.ToCompositeChildCylinder(cylinder));
            }

            // Spheres
            foreach (Sphere sphere in this.primitives_.OfType<Sphere>())
            {
                children.Add(PrimitiveConverter.ToCompositeChildSphere(sphere));
            }

            // PolySoup (multiple triangles make one polySoup child)
            IEnumerable<Triangle> triangles = this.primitives_.OfType<Triangle>();
            // All triangles are handed over together, and the converter may return several
            // geometry children for them.
            if (triangles.Count() > 0)
            {
                IEnumerable<CompositeChild> polySoupChildren = PrimitiveConverter.ToCompositeChildGeometries(triangles);
                foreach (CompositeChild polySoupChild in polySoupChildren)
                {
                    children.Add(polySoupChild);
                }
            }
            
            return (new Composite(children.ToArray()));
        }

        private BoundingBox2f MeasureBoundsXY()
        {
            // Starts inverted, so an empty leaf or a node with no children yields a box whose
            // minimum exceeds its maximum.
            float minX = Single.MaxValue;
            float minY = Single.MaxValue;
            float maxX = Single.MinValue;
            float maxY = Single.MinValue;

            if (this.IsLeaf)
            {
                foreach (Primitive primitive in this.primitives_)
                {
                    if (primitive.MinX < minX)
                    {
                        minX = primitive.MinX;
                    }
                    if (primitive.MinY < minY)
                    {
                        minY = primitive.MinY;
                    }
                    if (primitive.MaxX > maxX)
                    {
                        maxX = primitive.MaxX;
                    }
                    if (primitive.MaxY > maxY)
                    {
                        maxY = primitive.MaxY;
                    }
                }
            }
            else
            {
                // A split node's extent is the union of its children's extents, measured
                // recursively.
                foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
                {
                    BoundingBox2f primitiveBoundsXY = pair.Value.MeasureBoundsXY();

                    if (primitiveBoundsXY.Min.X < minX)
                    {
                        minX = primitiveBoundsXY.Min.X;
                    }
                    if (primitiveBoundsXY.Min.Y < minY)
                    {
                        minY = primitiveBoundsXY.Min.Y;
                    }
                    if (primitiveBoundsXY.Max.X > maxX)
                    {
                        maxX = primitiveBoundsXY.Max.X;
                    }
                    if (primitiveBoundsXY.Max.Y > maxY)
                    {
                        maxY = primitiveBoundsXY.Max.Y;
                    }
                }
            }

            return (new BoundingBox2f(new Vector2f(minX, minY), new Vector2f(maxX, maxY)));
        }

        private BoundingBox2f MeasureCentreDistributionBoundsXY()
        {
            // Same pattern as MeasureBoundsXY, but over primitive centres rather than extents, so
            // it gives the spread that a split by centre can separate.
            float minX = Single.MaxValue;
            float minY = Single.MaxValue;
            float maxX = Single.MinValue;
            float maxY = Single.MinValue;

            if (this.IsLeaf)
            {
                foreach (Primitive primitive in this.primitives_)
                {
                    if (primitive.CentreXY.X < minX)
                    {
                        minX = primitive.CentreXY.X;
                    }
                    if (primitive.CentreXY.Y < minY)
                    {
                        minY = primitive.CentreXY.Y;
                    }
                    if (primitive.CentreXY.X > maxX)
                    {
                        maxX = primitive.CentreXY.X;
                    }
                    if (primitive.CentreXY.Y > maxY)
                    {
                        maxY = primitive.CentreXY.Y;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
                {
                    BoundingBox2f primitiveBoundsXY = pair.Value.MeasureCentreDistributionBoundsXY();

                    if (primitiveBoundsXY.Min.X < minX)
                    {
                        minX = primitiveBoundsXY.Min.X;
                    }
                    if (primitiveBoundsXY.Min.Y < minY)
                    {
                        minY = primitiveBoundsXY.Min.Y;
                    }
                    if (primitiveBoundsXY.Max.X > maxX)
                    {
                        maxX = primitiveBoundsXY.Max.X;
                    }
                    if (primitiveBoundsXY.Max.Y > maxY)
                    {
                        maxY = primitiveBoundsXY.Max.Y;
                    }
                }
            }

            return (new BoundingBox2f(new Vector2f(minX, minY), new Vector2f(maxX, maxY)));
        }

        internal int CountPrimitives()
        {
            // A leaf counts its own list; a split node sums its children recursively.
            if (IsLeaf)
            {
                return (this.primitives_.Count);
            }

            int count = 0;

            foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
            {
                count += pair.Value.CountPrimitives();
            }

            return (count);
        }

        private int GetEstimatedSizeAsComposite()
        {
            if (IsLeaf)
            {
                // The leaf estimate is the sum of per-primitive EstimatedSize values; a split node
                // sums its children's estimates below.
                return (this.primitives_.Sum(prim => prim.EstimatedSize));
            }

            int sizeTotal = 0;
            foreach (KeyValuePair<Vector2i, PrimitiveCollection> pair in this.childPrimitiveCollectionMap_)
            {
                sizeTotal += pair.Value.GetEstimatedSizeAsComposite();
            }
            return (sizeTotal);
        }

        internal void CheckForSlimBoxes()
        {
            // Only logs a warning for each box thinner than the configured minimum; no box is
            // changed.
            List<Box> potentialSlimBoxes = new List<Box>();
            foreach(Box box in this.primitives_.OfType<Box>())
            {
                if (box.SmallestDimension < Config.TheConfig.Options.SmallestPermittedBoxDimension)
                {
                    potentialSlimBoxes.Add(box);
                }
            }
            foreach (Box slimBox in potentialSlimBoxes)
            { 
                Log.Log__Warning("Found a slim box with a smallest dimension of {0}m at [{1}, {2}, {3}]",
                    slimBox.SmallestDimension, slimBox.Centre.X, slimBox.Centre.Y, slimBox.Centre.Z);
            }
        }

        internal void CorrectSkewedBoxes()
        {
            // Each box in this leaf is adjusted in place by its own CorrectSkew.
            foreach (Box box in this.primitives_.OfType<Box>())
            {
                box.CorrectSkew();
            }
        }

        internal void RemapCollisionTypes()
        {
            // Loaded once for all instances; a failed load still caches an empty map, so the file
            // is not retried and later calls return early.
            if (collisionTypeMap_ == null)
            {
                collisionTypeMap_ = LoadCollisionTypeMappings();
            }

            if (collisionTypeMap_.Count == 0)
            {
                // No collision type mappings
                return;
            }

            foreach (Primitive primitive in this.primitives_)
            {
                primitive.RemapCollisionType(collisionTypeMap_);
            }
        }

        private Dictionary<string, string> LoadCollisionTypeMappings()
        {
            Dictionary<string, string> materialMap = new Dictionary<string, string>();

            // The path is built from an environment variable, so the file location depends on the
            // machine's tools root.
            string mappingPathname = Environment.ExpandEnvironmentVariables(@"%RS_TOOLSROOT%\etc\config\generic\collision_type_mappings.xml");
            try
            {
                XDocument mappingData = XDocument.Load(mappingPathname);
                foreach (XElement shader in mappingData.Root.Elements("collision_type_mapping"))
                {
                    // Source and target are lower-cased. A repeated source or a missing attribute
                    // throws, and the catch below then keeps the entries added before that point.
                    materialMap.Add(shader.Attribute("source").Value.ToLower(), shader.Attribute("target").Value.ToLower());
                }
            }
            catch (Exception)
            {
                // Any load or parse failure is reduced to a warning; the partly filled or empty
                // map is still returned and cached.
                Log.Log__Warning("The bounds processor was unable to load collision type mappings file from {0}", mappingPathname);
            }

            return (materialMap);
        }
    }
}
