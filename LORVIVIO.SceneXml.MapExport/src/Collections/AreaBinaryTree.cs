using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport.Collections
{
    /// <summary>
    /// Binary tree node over a 2D area: its value and the two halves it is split into.
    /// </summary>
    public class AreaBinaryTreeNode<T>
    {
        #region Properties
        /// <summary>Area of the node.</summary>
        public BoundingBox2f Area { get; private set; }

        /// <summary>Node value.</summary>
        public T Value { get; private set; }

        /// <summary>First half after a split; null for a leaf.</summary>
        public AreaBinaryTreeNode<T> Left { get; set; }

        /// <summary>Second half after a split; null for a leaf.</summary>
        public AreaBinaryTreeNode<T> Right { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public AreaBinaryTreeNode(BoundingBox2f area, T value)
        {
            this.Area = area;
            this.Value = value;
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// Binary tree that splits a 2D area into halves.
    /// </summary>
    public class AreaBinaryTree<T>
    {
        #region Properties
        /// <summary>Root node (the whole area).</summary>
        public AreaBinaryTreeNode<T> Root { get; set; }
        #endregion // Properties

        #region Controller Methods
        /// <summary>
        /// Every node at or below the given depth (0 is the root), pre-order: a node, then its
        /// left half, then its right half.
        /// </summary>
        public IEnumerable<AreaBinaryTreeNode<T>> Walk(int minDepth)
        {
            return (Walk(this.Root, 0, minDepth));
        }
        #endregion // Controller Methods

        #region Private Methods
        private static IEnumerable<AreaBinaryTreeNode<T>> Walk(AreaBinaryTreeNode<T> node, int depth, int minDepth)
        {
            if (null == node)
                yield break;
            if (depth >= minDepth)
                yield return (node);
            foreach (AreaBinaryTreeNode<T> n in Walk(node.Left, depth + 1, minDepth))
                yield return (n);
            foreach (AreaBinaryTreeNode<T> n in Walk(node.Right, depth + 1, minDepth))
                yield return (n);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport.Collections namespace
