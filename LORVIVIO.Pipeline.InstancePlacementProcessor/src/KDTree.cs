using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Base.Math;
using System.Diagnostics;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    /// <summary>
    /// Class which represents a k-d tree of instanced entities for batch partitioning.
    /// </summary>
    public class KDTree
    {
        #region Member Data
        private KDTreeNodeEntity m_RootEntityNode;
        private KDTreeNodeBatch m_RootBatchNode;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The number of dimensions in the k-d tree.
        /// </summary>
        public int NumDimensions { get; set; }

        /// <summary>
        /// The entities.
        /// </summary>
        public InstancedEntityList InstanceEntities { get; set; }

        /// <summary>
        /// The batches.
        /// </summary>
        public List<InstancedEntityList> InstanceLists { get; set; }

        /// <summary>
        /// The options for entity / batch partitioning.
        /// </summary>
        public InstancePlacementSerialiserOptions Options { get; private set; }

        /// <summary>
        /// The root node of the tree of entities.
        /// </summary>
        public KDTreeNodeEntity RootEntityNode { get; private set; }

        /// <summary>
        /// The root node of the tree of batches.
        /// </summary>
        public KDTreeNodeBatch RootBatchNode { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Built for partitioning entities; only ProcessEntities is usable after this constructor,
        /// since InstanceLists stays null.
        /// </summary>
        public KDTree(int dimensions, InstancedEntityList entities, InstancePlacementSerialiserOptions options)
        {
            this.NumDimensions = dimensions;
            this.InstanceEntities = entities;
            this.Options = options;
        }

        /// <summary>
        /// Built for partitioning batches; only ProcessBatches is usable after this constructor,
        /// since InstanceEntities stays null.
        /// </summary>
        public KDTree(int dimensions, List<InstancedEntityList> batches, InstancePlacementSerialiserOptions options)
        {
            this.NumDimensions = dimensions;
            this.InstanceLists = batches;
            this.Options = options;
        }
        #endregion // Constructor(s)

        #region Methods

        public void ProcessEntities()
        {
            this.m_RootEntityNode = this.Process(this.InstanceEntities, 0);
        }

        public void ProcessBatches()
        {
            this.m_RootBatchNode = this.Process(this.InstanceLists, 0);
        }

        /// <summary>
        /// Retrieves the leaf list of the k-d tree for entities
        /// </summary>
        /// <returns></returns>
        public List<InstancedEntityList> GetEntityLeaves()
        {
            List<InstancedEntityList> entityLeaves = new List<InstancedEntityList>();
            // Null until ProcessEntities runs, or when the input was empty, giving an empty list.
            if (null != this.m_RootEntityNode)
            {
                this.m_RootEntityNode.Visit(ref entityLeaves);
            }

            return entityLeaves;
        }

        /// <summary>
        /// Retrieves the leaf list of the k-d tree for batches
        /// </summary>
        /// <returns></returns>
        public List<List<InstancedEntityList>> GetBatchLeaves()
        {
            List<List<InstancedEntityList>> batchLeaves = new List<List<InstancedEntityList>>();
            // Null until ProcessBatches runs, or when the input was empty, giving an empty list.
            if (null != this.m_RootBatchNode)
            {
                this.m_RootBatchNode.Visit(ref batchLeaves);
            }

            return batchLeaves;
        }

        /// <summary>
        /// Splits recursively at the median until every leaf is under the instance limit and under
        /// the bound length limit on all axes.
        /// </summary>
        private KDTreeNodeEntity Process(IEnumerable<InstancedEntity> entities, int depth)
        {
            if (0 == entities.Count())
            {
                return null;
            }

            // Cycles the split axis with depth: X, Y, Z, then X again for three dimensions. A
            // dimension count above three leaves the sort null and throws below.
            int axis = depth % this.NumDimensions;
            IEnumerable<InstancedEntity> sortedEntities = null;
            // Sort the entities by their position on a specific axis.
            if (0 == axis)
            {
                sortedEntities = entities.OrderBy(instanceEntity => instanceEntity.Position.X);
            }
            else if (1 == axis)
            {
                sortedEntities = entities.OrderBy(instanceEntity => instanceEntity.Position.Y);
            }
            else if (2 == axis)
            {
                sortedEntities = entities.OrderBy(instanceEntity => instanceEntity.Position.Z);
            }

            // Select the median from the entities just sorted
            Int32 mid = sortedEntities.Count() / 2;
            InstancedEntity entity = sortedEntities.ElementAt(mid);

            // Create a parent node for this batch.
            InstancedEntityList newList = new InstancedEntityList();
            // Colour comes from the whole input list, so every node shares it.
            newList.ListColour = this.InstanceEntities.ListColour;
            newList.AddRange(entities);
            Vector3f rotation = new Vector3f(0, 0, 0);
            // Zero-sized box and zero distances are passed so Process only needs to compute this
            // list's own bounding box.
            BoundingBox3f worldSpaceBox = new BoundingBox3f(rotation, rotation);
            Single worldSpaceDistToLOD = 0.0f;
            Vector3f cameraExtents = new Vector3f(0, 0, 0);
            ((IInstancedEntityList)newList).Process(worldSpaceBox, -1.0f, 0.0f, 0.0f, worldSpaceDistToLOD, cameraExtents, 0);

            KDTreeNodeEntity node = new KDTreeNodeEntity(newList);
            node.Location = entity.Position;
            Single xSize = newList.BoundingBox.Max.X - newList.BoundingBox.Min.X;
            Single ySize = newList.BoundingBox.Max.Y - newList.BoundingBox.Min.Y;
            Single zSize = newList.BoundingBox.Max.Z - newList.BoundingBox.Min.Z;

            // Decide whether or not to split this node further.
            Int32 entityCount = sortedEntities.Count();
            // A negative MaxBoundLength switches the size test off, leaving only the instance
            // count.
            if (entityCount >= this.Options.MaxInstancesPerBatch || 
                (this.Options.MaxBoundLength >= 0 && (xSize >= this.Options.MaxBoundLength ||
                ySize >= this.Options.MaxBoundLength || zSize >= this.Options.MaxBoundLength)))
            {
                // Split it further.
                List<InstancedEntity> newEntityList = sortedEntities.ToList();
                // The median goes to the right half, e.g. 7 entities split 3 and 4. With a single
                // entity the left half is empty and the right half repeats the same entity at
                // every level, so recursion only ends if a lone entity passes both limits.
                IEnumerable<InstancedEntity> lhs = newEntityList.GetRange(0, mid);
                Int32 lhsCount = lhs.Count();
                IEnumerable<InstancedEntity> rhs = newEntityList.GetRange(mid, sortedEntities.Count() - mid);
                Int32 rhsCount = rhs.Count();

                node.LeftChild = this.Process(lhs, depth + 1);
                node.RightChild = this.Process(rhs, depth + 1);
            }
            else
            {
                // Don't split any further and just add the node as a child of the parent node.
                node.LeftChild = null;
                node.RightChild = null;
            }

            return node;
        }

        /// <summary>
        /// Groups batches into sections so each leaf holds fewer than MaxBatchesPerImap batches,
        /// splitting by batch box centre.
        /// </summary>
        private KDTreeNodeBatch Process(IEnumerable<InstancedEntityList> batches, int depth)
        {
            if (0 == batches.Count())
            {
                return null;
            }

            // Same axis cycling as for entities; only three dimensions are handled.
            int axis = depth % this.NumDimensions;
            IEnumerable<InstancedEntityList> sortedBatches = null;
            // Sort the batches by their position on a specific axis.
            if (0 == axis)
            {
                sortedBatches = batches.OrderBy(batch => batch.BoundingBox.Centre().X);
            }
            else if (1 == axis)
            {
                sortedBatches = batches.OrderBy(batch => batch.BoundingBox.Centre().Y);
            }
            else if (2 == axis)
            {
                sortedBatches = batches.OrderBy(batch => batch.BoundingBox.Centre().Z);
            }

            // Select the median from the batches just sorted
            Int32 mid = sortedBatches.Count() / 2;
            InstancedEntityList batch = sortedBatches.ElementAt(mid);
            List<InstancedEntityList> newList = new List<InstancedEntityList>();
            newList.AddRange(batches);
            KDTreeNodeBatch node = new KDTreeNodeBatch(newList);
            node.Location = batch.BoundingBox.Centre();

            // Decide whether or not to split this node further.
            if (sortedBatches.Count() < this.Options.MaxBatchesPerImap)
            {
                // Don't split the node and just add it as a child to the parent node.
                node.LeftChild = null;
                node.RightChild = null;
            }
            else
            {
                // Split the node further.
                List<InstancedEntityList> newBatchList = sortedBatches.ToList();
                // For 5 batches the halves are 2 and 3, with the median batch on the right.
                IEnumerable<InstancedEntityList> lhs = newBatchList.GetRange(0, mid);
                Int32 lhsCount = lhs.Count();
                IEnumerable<InstancedEntityList> rhs = newBatchList.GetRange(mid, sortedBatches.Count() - mid);
                Int32 rhsCount = rhs.Count();

                node.LeftChild = this.Process(lhs, depth + 1);
                node.RightChild = this.Process(rhs, depth + 1);
            }

            return node;
        }
        #endregion // Methods
    } // LORVIVIO.Pipeline.InstancePlacementProcessor.KDTree
} // LORVIVIO.Pipeline.InstancePlacementProcessor
