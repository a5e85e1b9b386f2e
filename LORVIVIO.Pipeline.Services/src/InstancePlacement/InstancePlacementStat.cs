using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.Services.InstancePlacement
{
    /// <summary>
    /// Aggregate instance placement figures over a set of instance batches: totals, minimum,
    /// maximum and average batch size, occupancy, volume and bound size, and the bounds of all
    /// batches.
    /// </summary>
    public abstract class InstancePlacementStat
    {
        #region Properties
        public int TotalBatchCount { get; protected set; }
        public int TotalInstanceCount { get; protected set; }
        public float TotalOccupancy { get; protected set; }
        public float TotalVolume { get; protected set; }
        public Vector3f TotalBoundSize { get; protected set; }

        public int MinInstances { get; protected set; }
        public int MaxInstances { get; protected set; }
        public float AverageInstances { get; protected set; }

        public float MinOccupancy { get; protected set; }
        public float MaxOccupancy { get; protected set; }
        public float AverageOccupancy { get; protected set; }

        public float MinVolume { get; protected set; }
        public float MaxVolume { get; protected set; }
        public float AverageVolume { get; protected set; }

        public Vector3f MinBoundSize { get; protected set; }
        public Vector3f MaxBoundSize { get; protected set; }
        public Vector3f AverageBoundSize { get; protected set; }

        /// <summary>
        /// Bounds enclosing every batch added.
        /// </summary>
        public BoundingBox3f BoundingBox { get; protected set; }
        #endregion // Properties

        #region Constructor(s)
        protected InstancePlacementStat()
        {
            this.BoundingBox = new BoundingBox3f();
            this.TotalBoundSize = new Vector3f(0.0f, 0.0f, 0.0f);
            this.MinBoundSize = new Vector3f(0.0f, 0.0f, 0.0f);
            this.MaxBoundSize = new Vector3f(0.0f, 0.0f, 0.0f);
            this.AverageBoundSize = new Vector3f(0.0f, 0.0f, 0.0f);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Adds one batch of instances.
        /// </summary>
        /// <param name="instanceCount">Number of instances in the batch.</param>
        /// <param name="occupancy">Instances per unit volume.</param>
        /// <param name="volume">Batch volume.</param>
        /// <param name="bounds">Batch bounds.</param>
        /// <param name="batchIndex">Index of the batch (-1 when not known).</param>
        public void AddInstanceBatch(int instanceCount, float occupancy, float volume, BoundingBox3f bounds, int batchIndex)
        {
            Vector3f size = bounds.Max - bounds.Min;
            bool first = (0 == this.TotalBatchCount);

            this.TotalBatchCount++;
            this.TotalInstanceCount += instanceCount;
            this.TotalOccupancy += occupancy;
            this.TotalVolume += volume;
            this.TotalBoundSize = this.TotalBoundSize + size;

            this.MinInstances = first ? instanceCount : System.Math.Min(this.MinInstances, instanceCount);
            this.MaxInstances = first ? instanceCount : System.Math.Max(this.MaxInstances, instanceCount);
            this.MinOccupancy = first ? occupancy : System.Math.Min(this.MinOccupancy, occupancy);
            this.MaxOccupancy = first ? occupancy : System.Math.Max(this.MaxOccupancy, occupancy);
            this.MinVolume = first ? volume : System.Math.Min(this.MinVolume, volume);
            this.MaxVolume = first ? volume : System.Math.Max(this.MaxVolume, volume);
            this.MinBoundSize = first ? new Vector3f(size) : new Vector3f(System.Math.Min(this.MinBoundSize.X, size.X),
                System.Math.Min(this.MinBoundSize.Y, size.Y), System.Math.Min(this.MinBoundSize.Z, size.Z));
            this.MaxBoundSize = first ? new Vector3f(size) : new Vector3f(System.Math.Max(this.MaxBoundSize.X, size.X),
                System.Math.Max(this.MaxBoundSize.Y, size.Y), System.Math.Max(this.MaxBoundSize.Z, size.Z));

            float count = this.TotalBatchCount;
            this.AverageInstances = this.TotalInstanceCount / count;
            this.AverageOccupancy = this.TotalOccupancy / count;
            this.AverageVolume = this.TotalVolume / count;
            this.AverageBoundSize = new Vector3f(this.TotalBoundSize.X / count,
                this.TotalBoundSize.Y / count, this.TotalBoundSize.Z / count);

            this.BoundingBox.Expand(bounds);
        }

        /// <summary>
        /// Adds every batch of each of the given stats.
        /// </summary>
        public void AddInstanceBatches(IEnumerable<InstancePlacementStat> batchList)
        {
            foreach (InstancePlacementStat batch in batchList)
            {
                this.AddInstanceBatch(batch.TotalInstanceCount, batch.TotalOccupancy,
                    batch.TotalVolume, batch.BoundingBox, -1);
            }
        }
        #endregion // Controller Methods
    }
} // LORVIVIO.Pipeline.Services.InstancePlacement namespace
