using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// One item of a <see cref="RsVirtualisedTreeView"/>: the data item, where it sits in the
    /// tree and whether it is expanded. Child nodes are made the first time they are needed.
    /// </summary>
    public class VirtualisedTreeNode : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// The child nodes; empty until <see cref="InitialiseChildNodes"/> has run.
        /// </summary>
        private readonly ObservableCollection<VirtualisedTreeNode> _childNodes;

        /// <summary>
        /// The tree view that shows the node.
        /// </summary>
        private readonly RsVirtualisedTreeView _owner;

        /// <summary>
        /// A value indicating whether the child nodes have been made.
        /// </summary>
        private bool _childNodesInitialised;

        /// <summary>
        /// A value indicating whether the node shows its children.
        /// </summary>
        private bool _isExpanded;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="VirtualisedTreeNode"/> class.
        /// </summary>
        /// <param name="owner">
        /// The tree view that shows the node.
        /// </param>
        /// <param name="item">
        /// The data item.
        /// </param>
        /// <param name="parent">
        /// The parent node; null for a root node.
        /// </param>
        internal VirtualisedTreeNode(RsVirtualisedTreeView owner, object item, VirtualisedTreeNode parent)
        {
            this._owner = owner;
            this.Item = item;
            this.Parent = parent;
            this.Depth = parent == null ? 0 : parent.Depth + 1;
            this._childNodes = new ObservableCollection<VirtualisedTreeNode>();
            this.ChildNodes = new ReadOnlyObservableCollection<VirtualisedTreeNode>(this._childNodes);
        }
        #endregion // Constructors

        #region Events
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Gets the child nodes; empty until <see cref="InitialiseChildNodes"/> has run.
        /// </summary>
        public ReadOnlyObservableCollection<VirtualisedTreeNode> ChildNodes { get; }

        /// <summary>
        /// Gets how deep the node sits; root nodes are at depth zero.
        /// </summary>
        public int Depth { get; }

        /// <summary>
        /// Gets a value indicating whether the node can have children: an item that says so
        /// itself is taken at its word, otherwise the item's children are looked at.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                IHieraricalDisplayItem displayItem = this.Item as IHieraricalDisplayItem;
                if (displayItem != null)
                {
                    return displayItem.IsExpandable;
                }

                if (this._childNodesInitialised)
                {
                    return this._childNodes.Count > 0;
                }

                IEnumerable children = this._owner.GetChildItems(this.Item);
                return children != null && children.GetEnumerator().MoveNext();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the node shows its children.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this._isExpanded;
            }

            set
            {
                if (this._isExpanded == value)
                {
                    return;
                }

                this._isExpanded = value;
                if (value)
                {
                    this.InitialiseChildNodes();
                }

                this.OnPropertyChanged("IsExpanded");
                this._owner.OnNodeExpansionChanged(this);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the children are being loaded in the background.
        /// Children are loaded as they are needed, on the calling thread, so this stays false.
        /// </summary>
        public bool IsExpandingAsynchronously { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the children are being reloaded in the background.
        /// Children are reloaded on the calling thread, so this stays false.
        /// </summary>
        public bool IsRefreshingAsynchronously { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a busy animation should show beside the node.
        /// </summary>
        public bool IsSpinAnimationVisible
        {
            get { return this.IsExpandingAsynchronously || this.IsRefreshingAsynchronously; }
        }

        /// <summary>
        /// Gets the data item.
        /// </summary>
        public object Item { get; }

        /// <summary>
        /// Gets the parent node; null for a root node.
        /// </summary>
        public VirtualisedTreeNode Parent { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Makes the child nodes from the item's children, once.
        /// </summary>
        public void InitialiseChildNodes()
        {
            if (this._childNodesInitialised)
            {
                return;
            }

            this._childNodesInitialised = true;
            IEnumerable children = this._owner.GetChildItems(this.Item);
            if (children == null)
            {
                return;
            }

            foreach (object child in children)
            {
                this._childNodes.Add(new VirtualisedTreeNode(this._owner, child, this));
            }

            this.OnPropertyChanged("IsExpandable");
        }

        /// <summary>
        /// Gets the node and all its made descendants, parents first.
        /// </summary>
        /// <returns>
        /// The node and its descendants.
        /// </returns>
        internal IEnumerable<VirtualisedTreeNode> SelfAndDescendants()
        {
            yield return this;
            foreach (VirtualisedTreeNode child in this._childNodes)
            {
                foreach (VirtualisedTreeNode node in child.SelfAndDescendants())
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Sets the expanded flag without telling the owner, for expanding many nodes at once.
        /// </summary>
        /// <param name="value">
        /// The new value.
        /// </param>
        internal void SetExpandedSilently(bool value)
        {
            if (this._isExpanded != value)
            {
                this._isExpanded = value;
                if (value)
                {
                    this.InitialiseChildNodes();
                }

                this.OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        /// <param name="name">
        /// The name of the property that changed.
        /// </param>
        private void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.VirtualisedTreeNode {Class}
} // LORVIVIO.Editor.Controls {Namespace}
