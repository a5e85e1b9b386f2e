using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A tree shown as a flat, virtualising list: each visible node of the tree is one row,
    /// indented by its depth. The data items' children are read through the property named by
    /// <see cref="ChildItemsPath"/>.
    /// </summary>
    public class RsVirtualisedTreeView : ListBox
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="ChildItemsPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChildItemsPathProperty;

        /// <summary>
        /// Identifies the <see cref="FilteredItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FilteredItemsSourceProperty;

        /// <summary>
        /// Identifies the <see cref="RootItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RootItemsSourceProperty;

        /// <summary>
        /// The root nodes.
        /// </summary>
        private readonly ObservableCollection<VirtualisedTreeNode> _rootNodes;

        /// <summary>
        /// The nodes shown as rows, in order.
        /// </summary>
        private readonly ObservableCollection<VirtualisedTreeNode> _visibleNodes;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsVirtualisedTreeView"/> class.
        /// </summary>
        static RsVirtualisedTreeView()
        {
            RootItemsSourceProperty =
                DependencyProperty.Register(
                    "RootItemsSource",
                    typeof(IEnumerable),
                    typeof(RsVirtualisedTreeView),
                    new FrameworkPropertyMetadata(null, OnRootItemsSourceChanged));
            ChildItemsPathProperty =
                DependencyProperty.Register(
                    "ChildItemsPath",
                    typeof(string),
                    typeof(RsVirtualisedTreeView),
                    new FrameworkPropertyMetadata("Children", OnRootItemsSourceChanged));
            FilteredItemsSourceProperty =
                DependencyProperty.Register(
                    "FilteredItemsSource",
                    typeof(IFilteredItemsSource),
                    typeof(RsVirtualisedTreeView),
                    new FrameworkPropertyMetadata(null, OnFilteredItemsSourceChanged));
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsVirtualisedTreeView),
                new FrameworkPropertyMetadata(typeof(RsVirtualisedTreeView)));
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsVirtualisedTreeView"/> class.
        /// </summary>
        public RsVirtualisedTreeView()
        {
            this._rootNodes = new ObservableCollection<VirtualisedTreeNode>();
            this.RootNodes = new ReadOnlyObservableCollection<VirtualisedTreeNode>(this._rootNodes);
            this._visibleNodes = new ObservableCollection<VirtualisedTreeNode>();
            this.ItemsSource = this._visibleNodes;
            this.DataContextChanged += (sender, e) =>
            {
                if (this.RootItemsSource == null)
                {
                    this.RecreateRootNodes();
                }
            };
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the name of the property of a data item that holds its children.
        /// </summary>
        public string ChildItemsPath
        {
            get { return (string)this.GetValue(ChildItemsPathProperty); }
            set { this.SetValue(ChildItemsPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the items that pass a filter; while set, only they, the nodes on the way
        /// to them and the descendants they keep are shown.
        /// </summary>
        public IFilteredItemsSource FilteredItemsSource
        {
            get { return (IFilteredItemsSource)this.GetValue(FilteredItemsSourceProperty); }
            set { this.SetValue(FilteredItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets the data item of the selected node; null when nothing is selected.
        /// </summary>
        public object RealSelectedItem
        {
            get { return (this.SelectedItem as VirtualisedTreeNode)?.Item; }
        }

        /// <summary>
        /// Gets or sets the top level data items. While unset, the data context is the hidden
        /// root of the tree and its children are the top level items.
        /// </summary>
        public IEnumerable RootItemsSource
        {
            get { return (IEnumerable)this.GetValue(RootItemsSourceProperty); }
            set { this.SetValue(RootItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets the root nodes.
        /// </summary>
        public ReadOnlyObservableCollection<VirtualisedTreeNode> RootNodes { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Selects the first row.
        /// </summary>
        public void SelectFirstItem()
        {
            if (this._visibleNodes.Count > 0)
            {
                this.SelectedItem = this._visibleNodes[0];
            }
        }

        /// <summary>
        /// Selects the node of the specified data item, expanding its ancestors so that it is
        /// shown.
        /// </summary>
        /// <param name="item">
        /// The data item to select.
        /// </param>
        /// <param name="action">
        /// How the selection changes.
        /// </param>
        /// <param name="bringIntoView">
        /// True to scroll the row into view.
        /// </param>
        /// <returns>
        /// True if the item was found.
        /// </returns>
        public bool SelectItem(object item, SelectionAction action, bool bringIntoView)
        {
            VirtualisedTreeNode node = this.FindNode(item);
            if (node == null)
            {
                return false;
            }

            for (VirtualisedTreeNode parent = node.Parent; parent != null; parent = parent.Parent)
            {
                parent.SetExpandedSilently(true);
            }

            this.RebuildVisibleNodes();
            switch (action)
            {
                case SelectionAction.SingleSelection:
                    this.SelectedItem = node;
                    break;
                case SelectionAction.ExtendSelection:
                case SelectionAction.AddToSelection:
                    if (this.SelectionMode == SelectionMode.Single)
                    {
                        this.SelectedItem = node;
                    }
                    else if (!this.SelectedItems.Contains(node))
                    {
                        this.SelectedItems.Add(node);
                    }

                    break;
                case SelectionAction.ToggleSelection:
                    if (this.SelectedItems.Contains(node))
                    {
                        this.SelectedItems.Remove(node);
                    }
                    else if (this.SelectionMode == SelectionMode.Single)
                    {
                        this.SelectedItem = node;
                    }
                    else
                    {
                        this.SelectedItems.Add(node);
                    }

                    break;
                case SelectionAction.RemoveFromSelection:
                    this.SelectedItems.Remove(node);
                    break;
                case SelectionAction.SetAnchorItem:
                    break;
            }

            if (bringIntoView)
            {
                this.ScrollIntoView(node);
            }

            return true;
        }

        /// <summary>
        /// Gets the children of a data item through <see cref="ChildItemsPath"/>.
        /// </summary>
        /// <param name="item">
        /// The data item.
        /// </param>
        /// <returns>
        /// The children, or null when the item has no such property.
        /// </returns>
        internal IEnumerable GetChildItems(object item)
        {
            string path = this.ChildItemsPath;
            if (item == null || String.IsNullOrEmpty(path))
            {
                return null;
            }

            PropertyDescriptor property = TypeDescriptor.GetProperties(item)[path];
            return property?.GetValue(item) as IEnumerable;
        }

        /// <summary>
        /// Shows or hides the children of a node that was expanded or collapsed.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        internal void OnNodeExpansionChanged(VirtualisedTreeNode node)
        {
            this.RebuildVisibleNodes();
        }

        /// <summary>
        /// Creates the row container.
        /// </summary>
        /// <returns>
        /// A new row container.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsVirtualisedTreeViewItem();
        }

        /// <summary>
        /// Determines whether an item is its own row container.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// True for a row container.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RsVirtualisedTreeViewItem;
        }

        /// <summary>
        /// Expands or collapses the selected node with the right and left keys.
        /// </summary>
        /// <param name="e">
        /// The key data.
        /// </param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            VirtualisedTreeNode node = this.SelectedItem as VirtualisedTreeNode;
            if (node != null && (e.Key == Key.Right || e.Key == Key.Left))
            {
                if (e.Key == Key.Right && !node.IsExpanded && node.IsExpandable)
                {
                    node.IsExpanded = true;
                    e.Handled = true;
                }
                else if (e.Key == Key.Left && node.IsExpanded)
                {
                    node.IsExpanded = false;
                    e.Handled = true;
                }
                else if (e.Key == Key.Left && node.Parent != null)
                {
                    this.SelectedItem = node.Parent;
                    e.Handled = true;
                }
            }

            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Remakes the root nodes when the root items, their collection or the child path
        /// change.
        /// </summary>
        private static void OnRootItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsVirtualisedTreeView view = (RsVirtualisedTreeView)d;
            if (e.Property == RootItemsSourceProperty)
            {
                INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
                if (oldCollection != null)
                {
                    oldCollection.CollectionChanged -= view.OnRootItemsCollectionChanged;
                }

                INotifyCollectionChanged newCollection = e.NewValue as INotifyCollectionChanged;
                if (newCollection != null)
                {
                    newCollection.CollectionChanged += view.OnRootItemsCollectionChanged;
                }
            }

            view.RecreateRootNodes();
        }

        /// <summary>
        /// Shows the filtered rows, or all rows again when the filter is cleared.
        /// </summary>
        private static void OnFilteredItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RsVirtualisedTreeView)d).RebuildVisibleNodes();
        }

        /// <summary>
        /// Finds the node of a data item, making child nodes as it searches.
        /// </summary>
        private VirtualisedTreeNode FindNode(object item)
        {
            Stack<VirtualisedTreeNode> pending = new Stack<VirtualisedTreeNode>(this._rootNodes.Reverse());
            while (pending.Count > 0)
            {
                VirtualisedTreeNode node = pending.Pop();
                if (Equals(node.Item, item))
                {
                    return node;
                }

                node.InitialiseChildNodes();
                foreach (VirtualisedTreeNode child in node.ChildNodes.Reverse())
                {
                    pending.Push(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Remakes the root nodes when the root collection changes.
        /// </summary>
        private void OnRootItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RecreateRootNodes();
        }

        /// <summary>
        /// Makes a root node for each root item and shows them.
        /// </summary>
        private void RecreateRootNodes()
        {
            this._rootNodes.Clear();
            IEnumerable items = this.RootItemsSource ?? this.GetChildItems(this.DataContext);
            if (items != null)
            {
                foreach (object item in items)
                {
                    this._rootNodes.Add(new VirtualisedTreeNode(this, item, null));
                }
            }

            this.RebuildVisibleNodes();
        }

        /// <summary>
        /// Works out the rows: every node whose ancestors are all expanded, or, while a filter
        /// is set, the matching nodes, their ancestors and the descendants they keep.
        /// </summary>
        private void RebuildVisibleNodes()
        {
            object selected = this.SelectedItem;
            List<VirtualisedTreeNode> rows = new List<VirtualisedTreeNode>();
            IFilteredItemsSource filter = this.FilteredItemsSource;
            if (filter == null)
            {
                foreach (VirtualisedTreeNode root in this._rootNodes)
                {
                    this.AddExpanded(root, rows);
                }
            }
            else
            {
                HashSet<object> matches = new HashSet<object>(filter.Cast<object>());
                foreach (VirtualisedTreeNode root in this._rootNodes)
                {
                    this.AddFiltered(root, matches, filter, rows);
                }
            }

            this._visibleNodes.Clear();
            foreach (VirtualisedTreeNode row in rows)
            {
                this._visibleNodes.Add(row);
            }

            if (selected != null && this._visibleNodes.Contains(selected))
            {
                this.SelectedItem = selected;
            }
        }

        /// <summary>
        /// Adds a node and, when it is expanded, its children's rows.
        /// </summary>
        private void AddExpanded(VirtualisedTreeNode node, List<VirtualisedTreeNode> rows)
        {
            rows.Add(node);
            if (node.IsExpanded)
            {
                foreach (VirtualisedTreeNode child in node.ChildNodes)
                {
                    this.AddExpanded(child, rows);
                }
            }
        }

        /// <summary>
        /// Adds the rows of a node's subtree that the filter keeps.
        /// </summary>
        /// <returns>
        /// True if any row of the subtree was added.
        /// </returns>
        private bool AddFiltered(
            VirtualisedTreeNode node, HashSet<object> matches, IFilteredItemsSource filter, List<VirtualisedTreeNode> rows)
        {
            if (matches.Contains(node.Item) &&
                filter.GetFilterDescendantsBehavior(node.Item) == FilterDescendantBehaviour.IncludeAllDescendants)
            {
                this.AddExpanded(node, rows);
                return true;
            }

            int index = rows.Count;
            rows.Add(node);
            bool anyChild = false;
            node.InitialiseChildNodes();
            foreach (VirtualisedTreeNode child in node.ChildNodes)
            {
                anyChild |= this.AddFiltered(child, matches, filter, rows);
            }

            if (!anyChild && !matches.Contains(node.Item))
            {
                rows.RemoveAt(index);
                return false;
            }

            return true;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsVirtualisedTreeView {Class}
} // LORVIVIO.Editor.Controls {Namespace}
