using System;
using System.Collections.Generic;

namespace LORVIVIO.SceneXml.MapExport.Collections
{
    /// <summary>
    /// Tree node: a value and its child nodes.
    /// </summary>
    public class TreeNode<T>
    {
        #region Properties
        /// <summary>Node value.</summary>
        public T Value { get; private set; }

        /// <summary>Child nodes.</summary>
        public List<TreeNode<T>> Neighbours { get; private set; }

        /// <summary>This node, then each child's subtree in order (pre-order).</summary>
        public IEnumerable<TreeNode<T>> DepthFirstSearch
        {
            get
            {
                yield return (this);
                foreach (TreeNode<T> child in this.Neighbours)
                {
                    foreach (TreeNode<T> node in child.DepthFirstSearch)
                        yield return (node);
                }
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public TreeNode(T value)
        {
            this.Value = value;
            this.Neighbours = new List<TreeNode<T>>();
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// Tree of values under one root node.
    /// </summary>
    public class Tree<T>
    {
        #region Properties
        /// <summary>Root node.</summary>
        public TreeNode<T> Root { get; private set; }

        /// <summary>Every node, pre-order from the root.</summary>
        public IEnumerable<TreeNode<T>> DepthFirstSearch
        {
            get { return (this.Root.DepthFirstSearch); }
        }
        #endregion // Properties

        #region Constructor(s)
        public Tree(TreeNode<T> root)
        {
            this.Root = root;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>The first node whose value matches, or null.</summary>
        public TreeNode<T> Find(Predicate<T> match)
        {
            foreach (TreeNode<T> node in this.DepthFirstSearch)
            {
                if (match(node.Value))
                    return (node);
            }
            return (null);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport.Collections namespace
