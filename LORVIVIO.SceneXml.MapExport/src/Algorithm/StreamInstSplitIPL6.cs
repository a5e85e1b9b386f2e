using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.SceneXml.MapExport.Collections;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport.Algorithm
{
    /// <summary>
    /// Splits Instance6 objects up between a set number of IPL6 files.
    /// </summary>
    /// This bases the processing around a AreaBinaryTree and the
    /// StreamedIPL6Container.  The ResizableContainer class no longer
    /// really makes sense here as we don't want to lose and data if we
    /// resize the split sections.
    /// 
    internal class StreamInstSplitIPL6
    {
        #region Enum
        /// <summary>
        /// Current split axis.
        /// </summary>
        private enum SplitAxis
        {
            XAxis,
            YAxis,
        }
        #endregion

        #region Variables
        /// <summary>
        /// Maximum objects per file.
        /// </summary>
        private readonly int MaxObjectsPerStreamIPL = 400;
        #endregion

        #region Split method
        /// <summary>
        /// Run split algorithm on a set of instances.
        /// </summary>
        /// <param name="iplContainer"></param>
        /// <returns></returns>
        public AreaBinaryTree<StreamedIPL6Container> Split(StreamedIPL6Container iplContainer)
        {
            // The root area spans only instances whose Object.IsObject() is true. Others stay in
            // the container and fall on the right side of the first split.
            BoundingBox2f instancesArea = this.CalcInstancesArea(iplContainer.Instances);
            AreaBinaryTree<StreamedIPL6Container> tree = new AreaBinaryTree<StreamedIPL6Container>();
            tree.Root = new AreaBinaryTreeNode<StreamedIPL6Container>(instancesArea, iplContainer);

            AreaBinaryTreeNode<StreamedIPL6Container> maxNode = null;
            // n is the ceiling of Instances.Count / MaxObjectsPerStreamIPL, so 401 instances give
            // n = 2 and 800 give n = 2. The loop makes n - 1 splits, which yields n leaves, each
            // split adding one leaf.
            int n = (iplContainer.Instances.Count + this.MaxObjectsPerStreamIPL - 1) / this.MaxObjectsPerStreamIPL;
            // With zero instances, or with MaxObjectsPerStreamIPL or fewer, n is 0 or 1, so the
            // loop never runs and the root is the only node.
            for (int i = n; i > 1; i--)
            {
                // Search for the node with the most objects.
                foreach (AreaBinaryTreeNode<StreamedIPL6Container> node in tree.Walk(0))
                {
                    // The comparison is strict, so on a tie the first node in walk order is kept.
                    if (maxNode != null && node.Value.Instances.Count > maxNode.Value.Instances.Count)
                        maxNode = node;
                    else if (maxNode == null)
                        maxNode = node;
                }
                this.SplitNode(maxNode);
                // Reset so the next pass searches the reshaped tree from scratch rather than
                // reusing the node that was just split.
                maxNode = null;
            }

            return (tree);
        }

        /// <summary>
        /// Split a single BinaryTreeNode instance.
        /// </summary>
        /// <param name="node"></param>
        private void SplitNode(AreaBinaryTreeNode<StreamedIPL6Container> node)
        {
            BoundingBox2f[] split = null;
            SplitAxis splitAxis = this.CalcSplitAxisAndAreas(node, out split);
            this.SplitInstances(node, split);

            // These counts are computed but not read.
            int numLeftObjs = node.Left.Value.Instances.Count;
            int numRightObjs = node.Right.Value.Instances.Count;

            // Clear runs only after SplitInstances has copied every list into the children, so no
            // instance is lost. It leaves the parent empty for the max-count search.
            node.Value.Clear();
        }

        private SplitAxis CalcSplitAxisAndAreas(AreaBinaryTreeNode<StreamedIPL6Container> node,
            out BoundingBox2f[] splits)
        {
            // The node is cut across its longer side, and a square area splits on X.
            SplitAxis splitAxis = SplitAxis.XAxis;
            float dX = (node.Area.Max.X - node.Area.Min.X);
            float dY = (node.Area.Max.Y - node.Area.Min.Y);
            if (dY > dX)
                splitAxis = SplitAxis.YAxis;

            // average2 is the mean offset of the instances from Area.Min along the split axis. For
            // offsets 10, 20 and 60 it is 30.
            float average2 = 0.0f;
            float local = 0.0f;
            foreach (Instance6 instance in node.Value.Instances)
            {
                switch (splitAxis)
                {
                    case SplitAxis.XAxis:
                        local = instance.Object.NodeTransform.Translation.X - 
                            node.Area.Min.X;
                        break;
                    case SplitAxis.YAxis:
                        local = instance.Object.NodeTransform.Translation.Y - 
                            node.Area.Min.Y;
                        break;
                }
                average2 += local;
            }
            // An empty container divides by zero here, giving NaN, and with it NaN split boxes.
            average2 /= node.Value.Instances.Count;

            splits = new BoundingBox2f[2];
            switch (splitAxis)
            {
                // The cut sits at Min plus the mean offset, measured forward from Min. With
                // Min 0, Max 100 and a mean of 30, the cut is at 30.
                case SplitAxis.XAxis:
                    splits[0] = new BoundingBox2f(
                        new Vector2f(node.Area.Min),
                        new Vector2f(node.Area.Min.X + average2, node.Area.Max.Y));
                    splits[1] = new BoundingBox2f(
                        new Vector2f(node.Area.Min.X + average2, node.Area.Min.Y),
                        new Vector2f(node.Area.Max));
                    break;
                case SplitAxis.YAxis:
                    splits[0] = new BoundingBox2f(
                        new Vector2f(node.Area.Min),
                        new Vector2f(node.Area.Max.X, node.Area.Min.Y + average2));
                    splits[1] = new BoundingBox2f(
                        new Vector2f(node.Area.Min.X, node.Area.Min.Y + average2),
                        new Vector2f(node.Area.Max));
                    break;
            }
            return (splitAxis);
        }

        /// <param name="node"></param>
        /// <param name="splits"></param>
        private void SplitInstances(AreaBinaryTreeNode<StreamedIPL6Container> node, BoundingBox2f[] splits)
        {
            node.Left = new AreaBinaryTreeNode<StreamedIPL6Container>(
                splits[0], new StreamedIPL6Container());
            node.Right = new AreaBinaryTreeNode<StreamedIPL6Container>(
                splits[1], new StreamedIPL6Container());

            // Split out IPLObject types.
            foreach (Instance6 object_ in node.Value.Instances)
            {
                Vector3f startTranslation = object_.Object.NodeTransform.Translation;
                Vector2f startTranslation2D = new Vector2f(startTranslation.X, startTranslation.Y);
                // The test uses the XY translation only; height has no effect on the side.
                if (splits[0].Contains(startTranslation2D))
                    node.Left.Value.Instances.Add(object_);
                else
                    node.Right.Value.Instances.Add(object_);
            }

            // Split out CarGen types.
            foreach (Instance6 carGen in node.Value.CarGens)
            {
                Vector3f translation = carGen.Object.NodeTransform.Translation;
                Vector2f translation2D = new Vector2f(translation.X, translation.Y);
                if (splits[0].Contains(translation2D))
                    node.Left.Value.CarGens.Add(carGen);
                else
                    node.Right.Value.CarGens.Add(carGen);
            }

            // Split out MiloPlus types..
            foreach (Instance6 miloPlus in node.Value.MiloPlus)
            {
                Vector3f translation = miloPlus.Object.NodeTransform.Translation;
                Vector2f translation2D = new Vector2f(translation.X, translation.Y);
                if (splits[0].Contains(translation2D))
                    node.Left.Value.MiloPlus.Add(miloPlus);
                else
                    node.Right.Value.MiloPlus.Add(miloPlus);
            }
        }

        /// <summary>
        /// Calculate the area bounding box a list of instances.
        /// </summary>
        /// <param name="instances"></param>
        /// <returns></returns>
        private BoundingBox2f CalcInstancesArea(IEnumerable<Instance6> instances)
        {
            BoundingBox2f instancesArea = new BoundingBox2f();
            foreach (Instance6 object_ in instances)
            {
                // We should never really end up with InstanceTypes in the StreamedIPL sections.
                if (object_.Object.IsObject())
                {
                    Vector3f start = object_.Object.NodeTransform.Translation;
                    Vector2f start2 = new Vector2f(start.X, start.Y);
                    instancesArea.Expand(start2);
                }
            }
            return (instancesArea);
        }
        #endregion
    } // StreamInstSplitIPL6
} // MapExport.Algorithm
