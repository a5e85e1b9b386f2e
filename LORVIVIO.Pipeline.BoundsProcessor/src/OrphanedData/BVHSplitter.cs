using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{   
    /// <summary>
    /// Handles separating primities into sets that can be written out into bvh files.
    /// Does this in a manner that helps push areas that are in need of basic protection against streamed
    /// in physics out as far as possible.
    /// </summary>
    internal class BVHSplitter
    {
        /// <summary>
        /// Constructor which takes the data needed to perform the splits.
        /// </summary>
        internal BVHSplitter(int maxBVHDataSize, IEnumerable<Primitive> primitives)
        {
            this.maxBVHDataSize_ = maxBVHDataSize;
            this.primitives_ = primitives;
        }

        /// <summary>
        /// Actually performs the required form of splitting.
        /// </summary>
        internal void Split(LORVIVIO.Bounds.BNDFile.CollisionType collisionType)
        {
            if (collisionType.HasFlag(LORVIVIO.Bounds.BNDFile.CollisionType.Mover))
            {
                this.SplitMover();
            }
            else
            {
                this.SplitNonMover();
            }
        }

        /// <summary>
        /// Actual implementation of the spliting when the primitives are mover primitives
        /// </summary>
        private void SplitMover()
        {
            PrimitiveBlock block = new PrimitiveBlock(this.primitives_);

            // This is the ratio of the estimated size to the block limit. Example: a 90,000-byte
            // group with a 50,000-byte limit gives 1.8, which is below 1.8 only if smaller, so it
            // falls to the 2x2 split.
            double session = (double)block.EstimatedSize / (double)this.maxBVHDataSize_;

            if (session < splitTwoThreshold_)
            {
                // If we are splitting, lets try to be cleaver about how we do it, since its mover blocks, we want to try and keep our fixed
                // planes in there as best as possible, so, only split in ONE dimension and then only as many times as we actually need
                if (block.BoundsXY.Width > block.BoundsXY.Height)
                {
                    this.Split(2, 1, block.BoundsXY);
                    return;
                }
                
                this.Split(1, 2, block.BoundsXY);
                return;
            }
            if (session < splitFourThreshold_)
            {
                this.Split(2, 2, block.BoundsXY);
                return;
            }
            if (session < splitSixThreshold_)
            {
                if (block.BoundsXY.Width > block.BoundsXY.Height)
                {
                    this.Split(3, 2, block.BoundsXY);
                    return;
                }
                
                this.Split(2, 3, block.BoundsXY);
                return;
            }
            if (session < splitNineThreshold_)
            {
                this.Split(3, 3, block.BoundsXY);
                return;
            }

            // Anything at or above the nine-way threshold gets a 4x4 grid. Any cell still over the
            // limit is packed again inside Split.
            this.Split(4, 4, block.BoundsXY);
        }

        /// <summary>
        /// Actual implementation of the spliting when the primitives are non mover primitives
        /// </summary>
        private void SplitNonMover()
        {
            // Extremely select method for non movers.  We don't care how big the blocks are (axis aligned), just that they are build up to right size
            List<List<Primitive>> primitivesByTile = new List<List<Primitive>>();
            // This packs greedily in input order. A new tile starts when the next primitive would
            // exceed the limit, so a single primitive larger than the limit still gets its own
            // tile.
            List<Primitive> tilePrimitives = new List<Primitive>();
            int tileSize = 0;
            
            foreach (Primitive primitive in this.primitives_)
            {
                if (tileSize + primitive.EstimatedSize > this.maxBVHDataSize_)
                {
                    primitivesByTile.Add(tilePrimitives);
                    tilePrimitives = new List<Primitive>();
                    tileSize = 0;
                }

                tilePrimitives.Add(primitive);
                tileSize += primitive.EstimatedSize;
            }

            if (tilePrimitives.Count > 0)
            {
                primitivesByTile.Add(tilePrimitives);
            }

            this.SplitPrimitives = primitivesByTile; 
        }

        /// <summary>
        /// Sub divides a bounding box into x/y areas, taking into account the need to place split lines in ides locations
        /// given the primitives landscape.
        /// </summary>
        private void Split(int divisionsX, int divisionsY, BoundingBox2f boundsXY)
        {
            // Work out the initial grid cell sizes and the min bounds from which to start building this up.
            float minX = boundsXY.Min.X;
            float minY = boundsXY.Min.Y;
            // With one division the width is the full extent and no split lines are produced for
            // that axis.
            float xMod = (boundsXY.Max.X - boundsXY.Min.X) / divisionsX;
            float yMod = (boundsXY.Max.Y - boundsXY.Min.Y) / divisionsY;
            
            // Try find the best places to put the x/y splits
            List<float> xAxisSplits = new List<float>();
            for (int index = 1; index < divisionsX; index++)
            {
                float split = minX + (xMod * index);
                // X split lines are positions along X, and they are tested as lines parallel to
                // the Y axis, hence CardinalAxis.Y.
                BestSplitFinder.FindBestSplit(this.primitives_, ref split, Primitive.CardinalAxis.Y, xMod);
                xAxisSplits.Add(split);
            }

            List<float> yAxisSplits = new List<float>();
            for (int index = 1; index < divisionsY; index++)
            {
                float split = minY + (yMod * index);
                BestSplitFinder.FindBestSplit(this.primitives_, ref split, Primitive.CardinalAxis.X, yMod);
                yAxisSplits.Add(split);
            }

            // Dish out the primitives into initial bvh x/y axis bins
            Dictionary<Vector2i, List<Primitive>> primitiveBuckets = new Dictionary<Vector2i,List<Primitive>>();
            foreach (Primitive primitive in this.primitives_)
            {
                // The default bin is the last one. A primitive goes to the first bin whose split
                // line is at or beyond its centre, so a centre exactly on a line falls into the
                // lower bin.
                int xBin = (divisionsX - 1);
                for (int xIndex = 0; xIndex < xAxisSplits.Count() && xBin != divisionsX; xIndex++)
                {
                    if (primitive.CentreXY.X <= xAxisSplits[xIndex])
                    {
                        xBin = xIndex;
                        break;
                    }
                }

                int yBin = (divisionsY - 1);
                for (int yIndex = 0; yIndex < yAxisSplits.Count() && yBin != divisionsY; yIndex++)
                {
                    if (primitive.CentreXY.Y <= yAxisSplits[yIndex])
                    {
                        yBin = yIndex;
                        break;
                    }
                }

                Vector2i key = new Vector2i(xBin, yBin);
                if (!primitiveBuckets.ContainsKey(key))
                {
                    primitiveBuckets.Add(key, new List<Primitive>());
                }
                primitiveBuckets[key].Add(primitive);
            }

            // Iterate through any bins that have too many bvh points and sub-divide again (note that we do this slightly differently
            // if the bins are tall thin, or short wide to maximize the chance of optimal division).
            List<List<Primitive>> packedPrimitives = new List<List<Primitive>>();
            List<Vector2i> keysToRemove = new List<Vector2i>();
            foreach (var kvp in primitiveBuckets)
            {
                PrimitiveBlock block = new PrimitiveBlock(kvp.Value);
                // Oversized cells are collected first and repacked afterwards, because
                // primitiveBuckets cannot be modified while it is being enumerated.
                if (block.EstimatedSize > this.maxBVHDataSize_)
                {
                    keysToRemove.Add(kvp.Key);
                }
            }

            foreach (Vector2i key in keysToRemove)
            {
                List<Primitive> primitives = primitiveBuckets[key];
                IEnumerable<Primitive> sortedPrimitives = null;
                // Primitives are sorted along the wider cell dimension before the greedy packing,
                // so the resulting chunks form strips.
                if (xMod >= yMod)
                {
                    // Create a list of packed data, sorted by simplest division method
                    sortedPrimitives = primitives.OrderBy(prim => prim.MinX);
                }
                else
                {
                    sortedPrimitives = primitives.OrderBy(prim => prim.MinY);
                }

                List<Primitive> packedPrims = new List<Primitive>();
                int estimatedSize = 0;
                foreach (Primitive primitive in sortedPrimitives)
                {
                    // This test uses >= whereas SplitNonMover uses >, so here a block never
                    // reaches exactly the limit. If the first primitive alone meets the limit, an
                    // empty list is added.
                    if (estimatedSize + primitive.EstimatedSize >= this.maxBVHDataSize_)
                    {
                        packedPrimitives.Add(packedPrims);
                        packedPrims = new List<Primitive>();
                        estimatedSize = 0;
                    }
                    packedPrims.Add(primitive);
                    estimatedSize += primitive.EstimatedSize;
                }

                if (packedPrims.Count > 0)
                {
                    packedPrimitives.Add(packedPrims);
                }

                // Remove the old bucket key
                primitiveBuckets.Remove(key);
            }

            // Store off the binned primitives ready for buildup later
            foreach (KeyValuePair<Vector2i, List<Primitive>> kvp in primitiveBuckets)
            {
                packedPrimitives.Add(kvp.Value);
            }
            this.SplitPrimitives = packedPrimitives;
        }

        /// <summary>
        /// This stays null until Split has run.
        /// </summary>
        internal IEnumerable<IEnumerable<Primitive>> SplitPrimitives
        {
            get;
            private set;
        }

        /// <summary>
        /// Each time we sub divide into two, four, six etc we reach an earlier threshold for
        /// the next division because our block size is getting smaller and rages algorithms work
        /// out used space vs available space (note that it appears as number put into nearest bin, so
        /// the moment we hit that last bin, we split to next level)
        /// </summary>
        private static readonly double splitDepreciationFactor_ = 0.9;
        /// <summary>
        /// The thresholds are 1.8, 3.24, 4.374 and 5.9049 size ratios, each reduced by 0.9 per
        /// level below the plain cell count.
        /// </summary>
        private static readonly double splitTwoThreshold_ = Math.Pow(splitDepreciationFactor_, 1) * 2.0;
        private static readonly double splitFourThreshold_ = Math.Pow(splitDepreciationFactor_, 2) * 4.0;
        private static readonly double splitSixThreshold_ = Math.Pow(splitDepreciationFactor_, 3) * 6.0;
        private static readonly double splitNineThreshold_ = Math.Pow(splitDepreciationFactor_, 4) * 9.0;

        private int maxBVHDataSize_;
        private IEnumerable<Primitive> primitives_;
    }
}
