using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.BoundsProcessor.BVHBuilder;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    internal class CompositeBuilder
    {
        internal CompositeBuilder(int maxBVHDataSize)
        {
            this.maxBVHDataSize_ = maxBVHDataSize;
            this.primitiveBucketMap_ = new Dictionary<BVHGeometryType, List<Primitive>>();
        }

        internal CompositeBuilder(int maxBVHDataSize, IEnumerable<Primitive> primitives)
            : this(maxBVHDataSize)
        {
            this.AddRange(primitives);
        }

        /// <summary>
        /// Add a new primitive to the bucket that it best belongs in.   We need to seperate by type here so that 
        /// we can reduce the number of BVH data blocks written out, and to do that we need to know what goes where.
        /// </summary>
        /// <param name="primitive">
        /// A reference to the primitive to add to the composite data.
        /// </param>
        internal void Add(Primitive primitive)
        {
            // The bucket key combines the collision type with whether each optional data array is
            // present, so one BVH never mixes primitives of different layouts.
            BVHGeometryType geometryType = new BVHGeometryType(
                primitive.CollisionType,
                primitive.MaterialColour != null ? true : false,
                primitive.SecondSurfaceDisplacements != null ? true : false,
                primitive.ShrunkVerts != null ? true : false,
                primitive.NumPerVertAttribs);

            if (!this.primitiveBucketMap_.ContainsKey(geometryType))
            {
                this.primitiveBucketMap_.Add(geometryType, new List<Primitive>());
            }
            this.primitiveBucketMap_[geometryType].Add(primitive);
        }

        /// <summary>
        /// Add a collection of new primitives to the buckets that they belong to.
        /// </summary>
        /// <param name="primitives">
        /// An enumerable collection of primitives to add to the buckets they belong to.
        /// </param>
        internal void AddRange(IEnumerable<Primitive> primitives)
        {
            foreach (Primitive primitive in primitives)
            {
                this.Add(primitive);
            }
        }

        /// <summary>
        /// Transform the primitive calculation into an OrphanedData Composite instance.
        /// </summary>
        /// <returns>
        /// OrphanedData Composite instance containing the children for this primitive calculation.
        /// </returns>
        internal Composite ToComposite()
        {
            List<CompositeChild> compositeChildren = new List<CompositeChild>();

            // Split each primitive bucket whose estimated size exceeds the maximum BVH data size and add the parts;
            // add others straight away
            List<Tuple<BNDFile.CollisionType, BVHBuilder.BVHBuilder>> bvhBuildupList = new List<Tuple<BNDFile.CollisionType, BVHBuilder.BVHBuilder>>();
            foreach (KeyValuePair<BVHGeometryType, List<Primitive>> pair in primitiveBucketMap_)
            {
                int estimatedSize = pair.Value.Sum(prim => prim.EstimatedSize);
                // A bucket that fits within the limit becomes one BVH. Larger buckets go through
                // BVHSplitter, which cuts by mover or non-mover strategy.
                if (estimatedSize <= this.maxBVHDataSize_)
                {
                    BVHBuilder.BVHBuilder bvhBuildup = new BVHBuilder.BVHBuilder(pair.Key.NumPerVertAttributes);
                    bvhBuildup.AppendRange(pair.Value);
                    bvhBuildupList.Add(new Tuple<BNDFile.CollisionType, BVHBuilder.BVHBuilder>(pair.Key.CollisionType, bvhBuildup));
                }
                else
                {
                    // We need to section up this cell build
                    BVHSplitter splitter = new BVHSplitter(this.maxBVHDataSize_, pair.Value);
                    splitter.Split(pair.Key.CollisionType);
                    foreach (IEnumerable<Primitive> childPrimitives in splitter.SplitPrimitives)
                    {
                        BVHBuilder.BVHBuilder bvhBuildup = new BVHBuilder.BVHBuilder(pair.Key.NumPerVertAttributes);
                        bvhBuildup.AppendRange(childPrimitives);
                        bvhBuildupList.Add(new Tuple<BNDFile.CollisionType, BVHBuilder.BVHBuilder>(pair.Key.CollisionType, bvhBuildup));
                    }
                }
            }

            // Build up in the composite list
            foreach (Tuple<BNDFile.CollisionType, BVHBuilder.BVHBuilder> bvhBuildup in bvhBuildupList)
            {
                // Every child uses the identity transform, because the primitive positions are
                // already in composite space.
                BVH bvh = bvhBuildup.Item2.ToBVH();

                // Transform for the children ---  Don't care about ORPH Material Colour, 2nd surface prims or per vertex attribs I think.
                CompositeChild child = new CompositeChild(bvhBuildup.Item1, bvh, Matrix34f.Identity);

                compositeChildren.Add(child);
            }

            // Return boundary object
            return new Composite(compositeChildren.ToArray());
        }

        private Dictionary<BVHGeometryType, List<Primitive>> primitiveBucketMap_;

        private int maxBVHDataSize_;
    }
}
