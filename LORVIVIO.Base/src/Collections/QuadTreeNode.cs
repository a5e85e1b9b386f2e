namespace LORVIVIO.Base.Collections
{
    using System.Collections.Generic;
    using System.Linq;
    using LORVIVIO.Base.Math;

    /// <summary>
    /// A node of a <see cref="QuadTree{T}"/>: a box, the items that lie in it but in none of its
    /// four child boxes, and the children once the node has been split.
    /// </summary>
    public class QuadTreeNode<T> where T : IHasBoundingBox2f
    {
        #region Member Data
        /// <summary>
        /// The four quadrants; empty while the node is a leaf.
        /// </summary>
        private readonly List<QuadTreeNode<T>> _children;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The box of the node.
        /// </summary>
        internal BoundingBox2f Bounds
        {
            get;
            private set;
        }

        /// <summary>
        /// Depth of the node; the root is at 0.
        /// </summary>
        internal int Depth
        {
            get;
            private set;
        }

        /// <summary>
        /// Items held by this node itself.
        /// </summary>
        public List<T> Contents
        {
            get;
            private set;
        }

        /// <summary>
        /// The four quadrants (empty for a leaf).
        /// </summary>
        internal IReadOnlyList<QuadTreeNode<T>> Children
        {
            get { return (this._children); }
        }

        /// <summary>
        /// Items of this node and of all nodes below it.
        /// </summary>
        public IEnumerable<T> SubTreeContents
        {
            get { return (this.Contents.Concat(this._children.SelectMany(child => child.SubTreeContents))); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// An empty leaf node.
        /// </summary>
        internal QuadTreeNode(BoundingBox2f bounds, int depth)
        {
            this.Bounds = bounds;
            this.Depth = depth;
            this.Contents = new List<T>();
            this._children = new List<QuadTreeNode<T>>();
        }
        #endregion // Constructor(s)

        #region Internal Methods
        /// <summary>
        /// Whether the box lies wholly inside this node's box.
        /// </summary>
        internal bool Encloses(BoundingBox2f box)
        {
            return (this.Bounds.Contains(box.Min) && this.Bounds.Contains(box.Max));
        }

        /// <summary>
        /// Creates the four quadrants of a leaf.
        /// </summary>
        internal void CreateChildren()
        {
            Vector2f min = this.Bounds.Min;
            Vector2f max = this.Bounds.Max;
            Vector2f centre = this.Bounds.Centre();
            this._children.Add(new QuadTreeNode<T>(new BoundingBox2f(new Vector2f(min.X, min.Y), new Vector2f(centre.X, centre.Y)), this.Depth + 1));
            this._children.Add(new QuadTreeNode<T>(new BoundingBox2f(new Vector2f(centre.X, min.Y), new Vector2f(max.X, centre.Y)), this.Depth + 1));
            this._children.Add(new QuadTreeNode<T>(new BoundingBox2f(new Vector2f(min.X, centre.Y), new Vector2f(centre.X, max.Y)), this.Depth + 1));
            this._children.Add(new QuadTreeNode<T>(new BoundingBox2f(new Vector2f(centre.X, centre.Y), new Vector2f(max.X, max.Y)), this.Depth + 1));
        }

        /// <summary>
        /// Takes the items of the children back into this node and makes it a leaf again.
        /// </summary>
        internal void MergeChildren()
        {
            this.Contents.AddRange(this._children.SelectMany(child => child.SubTreeContents));
            this._children.Clear();
        }
        #endregion // Internal Methods
    }
}
