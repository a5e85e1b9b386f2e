namespace LORVIVIO.Base.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LORVIVIO.Base.Math;

    /// <summary>
    /// Quad tree of items with 2D bounds. An item goes to the deepest node whose box holds it
    /// wholly; a callback decides when a node is split into four quadrants.
    /// </summary>
    public class QuadTree<T> where T : IHasBoundingBox2f
    {
        #region Constants
        /// <summary>
        /// What to do with a node after an item is added to it.
        /// </summary>
        public enum Operation
        {
            /// <summary>
            /// Split the node into four quadrants, moving down the items that fit in one.
            /// </summary>
            Split,

            /// <summary>
            /// Leave the node as it is; its items stay in it or in its existing children.
            /// </summary>
            Children
        }

        /// <summary>
        /// Nodes this deep are not split, so items that share a spot cannot split without end.
        /// </summary>
        private const int MaximumDepth = 16;
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// The root node.
        /// </summary>
        private readonly QuadTreeNode<T> _root;

        /// <summary>
        /// Decides whether a node splits.
        /// </summary>
        private readonly Func<QuadTreeNode<T>, Operation> _splitFilter;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// An empty tree over the given box.
        /// </summary>
        /// <param name="bounds">Box of the root node.</param>
        /// <param name="splitFilter">Called for a node after an item is added to it.</param>
        public QuadTree(BoundingBox2f bounds, Func<QuadTreeNode<T>, Operation> splitFilter)
        {
            if (null == bounds)
                throw (new ArgumentNullException("bounds"));
            if (null == splitFilter)
                throw (new ArgumentNullException("splitFilter"));

            this._root = new QuadTreeNode<T>(bounds, 0);
            this._splitFilter = splitFilter;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Adds an item, starting at the node at the given depth on its way down (0: the root).
        /// </summary>
        public void Insert(T item, int depth)
        {
            QuadTreeNode<T> node = this._root;
            while (node.Depth < depth && node.Children.Count > 0)
            {
                QuadTreeNode<T> child = node.Children.FirstOrDefault(c => c.Encloses(item.Bound));
                if (null == child)
                    break;
                node = child;
            }
            this.Insert(node, item);
        }

        /// <summary>
        /// Merges split nodes back where the split left quadrants below the lower limit, as long
        /// as the merged node stays within the upper limit. Deepest nodes are merged first.
        /// </summary>
        /// <param name="value">Value of a node and everything below it (e.g. its item count).</param>
        public void MergeLowValueNodes(Func<QuadTreeNode<T>, int> value, int lowerLimit, int upperLimit)
        {
            this.Merge(this._root, value, lowerLimit, upperLimit);
        }

        /// <summary>
        /// Calls the action for every node, parents before their children.
        /// </summary>
        public void ForEach(Action<QuadTreeNode<T>> action)
        {
            Stack<QuadTreeNode<T>> nodes = new Stack<QuadTreeNode<T>>();
            nodes.Push(this._root);
            while (nodes.Count > 0)
            {
                QuadTreeNode<T> node = nodes.Pop();
                action(node);
                for (int index = node.Children.Count - 1; index >= 0; --index)
                    nodes.Push(node.Children[index]);
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Adds the item to the deepest node below this one that holds it wholly, then lets the
        /// split filter decide on that node.
        /// </summary>
        private void Insert(QuadTreeNode<T> node, T item)
        {
            QuadTreeNode<T> child = node.Children.FirstOrDefault(c => c.Encloses(item.Bound));
            if (null != child)
            {
                this.Insert(child, item);
                return;
            }

            node.Contents.Add(item);
            if (node.Children.Count == 0 && node.Depth < MaximumDepth &&
                Operation.Split == this._splitFilter(node))
            {
                node.CreateChildren();
                List<T> items = new List<T>(node.Contents);
                node.Contents.Clear();
                foreach (T contained in items)
                    this.Insert(node, contained);
            }
        }

        /// <summary>
        /// Merges bottom-up below and at the node.
        /// </summary>
        private void Merge(QuadTreeNode<T> node, Func<QuadTreeNode<T>, int> value, int lowerLimit, int upperLimit)
        {
            if (node.Children.Count == 0)
                return;

            foreach (QuadTreeNode<T> child in node.Children)
                this.Merge(child, value, lowerLimit, upperLimit);

            if (node.Children.All(child => child.Children.Count == 0) &&
                node.Children.Any(child => value(child) < lowerLimit) &&
                value(node) <= upperLimit)
            {
                node.MergeChildren();
            }
        }
        #endregion // Private Methods
    }
}
