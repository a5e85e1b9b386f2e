using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    /// <summary>
    /// A block of primitives
    /// </summary>
    internal class PrimitiveBlock
    {
        #region Properties

        /// <summary>
        /// The number of primitives in this block
        /// </summary>
        internal int NumPrimitives { get; private set; }

        /// <summary>
        /// The estimated memory usage of this block
        /// </summary>
        internal int EstimatedSize { get; private set; }

        /// <summary>
        /// The bounding box of the block
        /// </summary>
        internal BoundingBox2f BoundsXY { get; private set; }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="primitives"></param>
        internal PrimitiveBlock(IEnumerable<Primitive> primitives)
        {
            // The sequence is enumerated three times (Count, Sum, foreach), so it must yield the
            // same primitives on each pass.
            this.NumPrimitives = primitives.Count();
            this.EstimatedSize = primitives.Sum(prim => prim.EstimatedSize);

            // The minimums start at float.MaxValue and the maximums at float.MinValue (the most
            // negative float), so the first primitive always replaces them.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            foreach (var prim in primitives)
            {
                if (prim.MinX < minX) { minX = prim.MinX; }
                if (prim.MinY < minY) { minY = prim.MinY; }

                if (prim.MaxX > maxX) { maxX = prim.MaxX; }
                if (prim.MaxY > maxY) { maxY = prim.MaxY; }
            }

            // With no primitives the box stays inverted, with min at float.MaxValue and max at
            // float.MinValue, while NumPrimitives and EstimatedSize are 0.
            this.BoundsXY = new BoundingBox2f(new Vector2f(minX, minY), new Vector2f(maxX, maxY));
        }

        #endregion // Constructor
    }

} // LORVIVIO.Pipeline.BoundsProcessor.OrphanedData namespace
