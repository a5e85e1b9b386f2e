using System;
using System.Collections.Generic;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    /// <summary>
    /// Node of a k-d tree of instanced entities.
    /// </summary>
    public class KDTreeNodeEntity
    {
        public Vector3f Location;
        public KDTreeNodeEntity LeftChild;
        public KDTreeNodeEntity RightChild;
        public InstancedEntityList Entities;

        public KDTreeNodeEntity(InstancedEntityList entities)
        {
            this.Entities = entities;
        }

        /// <summary>
        /// Visits this node and all child nodes storing the leaf nodes in the supplied list
        /// </summary>
        /// <param name="lists"></param>
        public void Visit(ref List<InstancedEntityList> lists)
        {
            // Only childless nodes are leaves; interior nodes hold a copy of every entity below
            // them and are not reported.
            if (null == this.LeftChild && null == this.RightChild)
            {
                lists.Add(this.Entities);
            }

            // Left before right keeps leaves in ascending order along each split axis.
            if (null != this.LeftChild)
            {
                this.LeftChild.Visit(ref lists);
            }
            if (null != this.RightChild)
            {
                this.RightChild.Visit(ref lists);
            }
        }
    }

    public class KDTreeNodeBatch
    {
        public LORVIVIO.Base.Math.Vector3f Location;
        public KDTreeNodeBatch LeftChild;
        public KDTreeNodeBatch RightChild;
        public List<InstancedEntityList> Batches;

        public KDTreeNodeBatch(List<InstancedEntityList> batches)
        {
            this.Batches = batches;
        }

        /// <summary>
        /// Visits this node and all child nodes storing the leaf nodes in the supplied list
        /// </summary>
        /// <param name="lists"></param>
        public void Visit(ref List<List<InstancedEntityList>> lists)
        {
            // Only childless nodes are leaves; interior nodes keep every batch below them and are
            // not reported.
            if (null == this.LeftChild && null == this.RightChild)
            {
                lists.Add(this.Batches);
            }

            if (null != this.LeftChild)
            {
                this.LeftChild.Visit(ref lists);
            }
            // Left before right keeps the leaf order matching the sorted split order.
            if (null != this.RightChild)
            {
                this.RightChild.Visit(ref lists);
            }
        }
    }
}
