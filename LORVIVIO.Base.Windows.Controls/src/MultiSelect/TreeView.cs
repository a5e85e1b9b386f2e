using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Base.Windows.Controls.MultiSelect
{
    /// <summary>
    /// Implementation of a Treeview allowing for multi selection
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(TreeViewItem))]
    public class TreeView : System.Windows.Controls.TreeView
    {
        #region Dependency Properties

        /// <summary>
        /// Selected Item dependency property
        /// </summary>
        public static DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeView), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Selection mode dependency property
        /// </summary>
        public static DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(TreeView), new FrameworkPropertyMetadata(SelectionMode.Single));

        #endregion
        #region Public Events

        public event SelectionChangedEventHandler SelectionChanged;

        #endregion
        #region Fields

        internal List<object> RemovedItems = new List<object>();

        internal List<object> AddedItems = new List<object>();

        /// <summary>
        /// Selected items
        /// </summary>
        public IList m_selectedItems = new ObservableCollection<object>();

        internal TreeViewItem AnchorItem = null;

        internal Dictionary<object, TreeViewItem> m_treeViewSelectedItems = new Dictionary<object, TreeViewItem>();

        /// <summary>
        /// The selected tree view item
        /// </summary>
        public TreeViewItem SelectedTreeViewItem = null;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeView" /> class.
        /// </summary>
        public TreeView()
        {
            // Making the tree a focus scope gives it its own logical focus for keyboard handling
            // inside the control.
            this.Focusable = true;
            FocusManager.SetIsFocusScope(this, true);
        }

        #endregion
        #region Helper Methods

        internal void OnSelectionChanged()
        {
            // The handler is copied into a local so the null check and the call see the same
            // delegate.
            SelectionChangedEventHandler handler = SelectionChanged;
            if (handler != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, RemovedItems, AddedItems));
            }
        }

        /// <summary>
        /// Containers are this namespace's TreeViewItem, which the selection logic casts to.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItem();
        }

        /// <summary>
        /// Items that are already TreeViewItems are used as their own containers.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItem;
        }

        /// <summary>
        /// Fresh lists are created rather than cleared, because the SelectionChangedEventArgs from
        /// an earlier batch still hold the previous lists.
        /// </summary>
        internal void BeginUpdate()
        {
            // When the collection supports batching, its change notifications are suspended until
            // EndUpdate.
            if (SelectedItems is IBeginEndCollection)
                (SelectedItems as IBeginEndCollection).BeginUpdate();

            RemovedItems = new List<object>();
            AddedItems = new List<object>();
        }

        /// <summary>
        /// SelectionChanged is raised on every EndUpdate, even when nothing was added or removed.
        /// </summary>
        internal void EndUpdate()
        {
            if (SelectedItems is IBeginEndCollection)
                (SelectedItems as IBeginEndCollection).EndUpdate();

            OnSelectionChanged();
        }

        /// <summary>
        /// This walks depth-first, yielding each parent before its children. It only visits
        /// containers that have been generated and only descends into expanded items. Indexes whose
        /// container lookup throws or returns null are skipped.
        /// </summary>
        internal static IEnumerable<TreeViewItem> GetExpandedTreeViewItems(ItemsControl control)
        {
            for (int i = 0; i < control.Items.Count; ++i)
            {
                TreeViewItem treeItem = null;
                try
                {
                    treeItem = control.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                }
                catch { continue; }

                if (treeItem == null)
                    continue;

                yield return treeItem;

                if (treeItem.IsExpanded)
                {
                    foreach (TreeViewItem subTreeItem in TreeView.GetExpandedTreeViewItems(treeItem))
                    {
                        yield return subTreeItem;
                    }
                }
            }
        }

        /// <summary>
        /// The generator status is only checked at this level. Children are collected through
        /// GetExpandedTreeViewItems, which has no such check.
        /// </summary>
        internal static IEnumerable<object> GetExpandedTreeViewData(ItemsControl control)
        {
            for (int i = 0; i < control.Items.Count; ++i)
            {
                TreeViewItem treeItem = null;
                try
                {
                    if (control.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        treeItem = control.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                    }
                }
                catch { continue; }

                if (treeItem == null)
                    continue;

                yield return treeItem.HeaderData;

                if (treeItem.IsExpanded)
                {
                    foreach (TreeViewItem subTreeItem in TreeView.GetExpandedTreeViewItems(treeItem))
                    {
                        yield return subTreeItem.HeaderData;
                    }
                }
            }
        }

        /// <summary>
        /// This keeps SelectedItem, SelectedItems, TreeViewSelectedItems and SelectedTreeViewItem
        /// in step for one container. The anchor only moves on selection, never on deselection.
        /// </summary>
        internal void ChangeSingleSelection(object data, TreeViewItem item, bool selected)
        {
            // Mark as anchor item
            if (selected)
            {
                AnchorItem = item;
            }

            if (SelectionMode == SelectionMode.Single)
            {
                // Single mode keeps exactly one dictionary entry, keyed by the container's
                // HeaderData, even when deselecting; a container with null HeaderData gets none.
                SelectedItem = (selected ? data : null);

                TreeViewSelectedItems.Clear();
                if (item.HeaderData != null)
                    TreeViewSelectedItems.Add(item.HeaderData, item);
            }
            else
            {
                // In multiple mode, SelectedItem and SelectedTreeViewItem are first reset. They
                // are then set from the first entry of SelectedItems, not from the item just
                // clicked.
                SelectedItem = null;
                SelectedTreeViewItem = null;

                if (selected)
                {
                    AddToSelectedItems(data);

                    if (item.HeaderData != null)
                    {
                        if (!TreeViewSelectedItems.ContainsKey(item.HeaderData))
                            TreeViewSelectedItems.Add(item.HeaderData, item);

                        // The lookup is keyed by SelectedItems[0]; when that first selected data
                        // item is null or has no entry, SelectedTreeViewItem stays null.
                        if (SelectedItems[0] != null)
                            TreeViewSelectedItems.TryGetValue(SelectedItems[0], out SelectedTreeViewItem);
                    }

                    SelectedItem = SelectedItems[0];
                }
                else
                {
                    RemoveFromSelectedItems(data);

                    // A container with null header data was never given a dictionary entry.
                    if (item.HeaderData != null && TreeViewSelectedItems.ContainsKey(item.HeaderData))
                        TreeViewSelectedItems.Remove(item.HeaderData);

                    // If we have selected items left set the first one as the main selected item
                    if (SelectedItems.Count > 0)
                        SelectedItem = SelectedItems[0];

                    // If every item was deselected, SelectedItem and SelectedTreeViewItem stay
                    // null from the reset above; SelectedTreeViewItem also stays null when the
                    // first selected data item is null or has no entry.
                    if (SelectedItems.Count > 0 && SelectedItems[0] != null)
                        TreeViewSelectedItems.TryGetValue(SelectedItems[0], out SelectedTreeViewItem);
                }
            }
        }

        /// <summary>
        /// A null exceptions list deselects every tracked container. When notifyChange is false, no
        /// event is raised and the Added/Removed lists are left as they are.
        /// </summary>
        internal void ClearSelectionApartFrom(IList<TreeViewItem> exceptions, bool notifyChange)
        {
            if (notifyChange)
                BeginUpdate();

            List<TreeViewItem> itemsToChange = new List<TreeViewItem>();
            // Targets are collected first, so the dictionary is not enumerated while IsSelected
            // changes run.
            foreach (TreeViewItem item in TreeViewSelectedItems.Values)
            {
                if (exceptions == null || (exceptions != null && !exceptions.Contains(item)))
                    itemsToChange.Add(item);
            }

            foreach (TreeViewItem item in itemsToChange)
            {
                item.IsSelected = false;
                BindingExpression be = item.GetBindingExpression(TreeViewItem.IsSelectedProperty);
                if (be != null && be.ParentBindingBase != null)
                {
                    Binding b = be.ParentBindingBase as Binding;
                    if (b.Mode == BindingMode.TwoWay || b.Mode == BindingMode.OneWayToSource)
                    {
                        PropertyPath path = b.Path;
                        // Only a plain property name on HeaderData resolves here. Otherwise the
                        // source is left unchanged.
                        PropertyInfo pi = item.HeaderData.GetType().GetProperty(path.Path);
                        if (pi != null)
                        {
                            pi.SetValue(item.HeaderData, false, null);
                        }
                    }
                }
            }

            if (notifyChange)
                EndUpdate();
        }

        /// <summary>
        /// Adding is skipped for duplicates, so SelectedItems never holds the same object twice
        /// through this path.
        /// </summary>
        private bool AddToSelectedItems(object data)
        {
            // Return true if the an item was added, otherwise false meaning that it was
            // possibly already part of the selected items.
            if (!SelectedItems.Contains(data))
            {
                SelectedItems.Add(data);
                return true;
            }

            return false;
        }

        private bool RemoveFromSelectedItems(object data)
        {
            // Return true if the an item was removed, otherwise false meaning that it wasn't
            // part of the selected items.
            if (SelectedItems.Contains(data))
            {
                SelectedItems.Remove(data);
                return true;
            }

            return false;
        }

        #endregion
        #region Overriden Methods

        /// <summary>
        /// OnItemsCollectionChanged override to ensure that all deleted items are removed from 
        /// the selected items collection. If we don't have a selected treeviewitem then we will need
        /// to pick a new one to set as the treeviews selected item.
        /// </summary>
        /// <param name="e">
        /// The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the
        /// event data.
        /// </param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // A reset names no old items and makes every container anew, so the whole selection
            // is dropped.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                BeginUpdate();
                SelectedItems.Clear();
                TreeViewSelectedItems.Clear();
                SelectedItem = null;
                SelectedTreeViewItem = null;
                EndUpdate();
            }
            // Otherwise only removals are handled here. BeginUpdate and EndUpdate wrap the whole
            // pass, so pruning the selection and picking a replacement raise a single
            // SelectionChanged.
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                BeginUpdate();

                // Check if any items we removed were contained in our selected items collection,
                // and drop their containers too, so both collections stay in step
                foreach (object item in e.OldItems)
                {
                    if (SelectedItems.Contains(item))
                    {
                        SelectedItems.Remove(item);
                        TreeViewSelectedItems.Remove(item);
                    }
                }

                // With no items left, nothing is reselected and the selection stays empty.
                if (Items.Count >= 1)
                {
                    if (SelectionMode == SelectionMode.Single)
                    {
                        // In single mode the first root container is always selected after a
                        // removal, even if a surviving item was already selected. While container 0
                        // has not been generated (the tree not shown yet), nothing is selected.
                        TreeViewItem first = (TreeViewItem)ItemContainerGenerator.ContainerFromIndex(0);
                        if (first != null)
                            first.IsSelected = true;
                    }
                    else
                    {
                        // In multiple mode the first root is selected only when no expanded,
                        // generated container is still selected.
                        bool bSelect = true;

                        foreach (TreeViewItem item in GetExpandedTreeViewItems(this))
                        {
                            if (item.IsSelected)
                            {
                                bSelect = false;
                                break;
                            }
                        }

                        if (bSelect)
                        {
                            TreeViewItem first = (TreeViewItem)ItemContainerGenerator.ContainerFromIndex(0);
                            if (first != null)
                                first.IsSelected = true;
                        }
                    }
                }

                EndUpdate();
            }

            // Pass the event to the base implementation just incase they need to
            // do something too.
            base.OnItemsChanged(e);
        }

        #endregion

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selection mode.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// The collection of selected items.
        /// </summary>
        public IList SelectedItems
        {
            get { return m_selectedItems; }
            set { m_selectedItems = value; }
        }

        /// <summary>
        /// Maps each selected data item to its container. The keys must be unique and non-null, as
        /// Dictionary requires.
        /// </summary>
        internal Dictionary<object, TreeViewItem> TreeViewSelectedItems
        {
            get { return m_treeViewSelectedItems; }
            set { m_treeViewSelectedItems = value; }
        }

        /// <summary>
        /// Clear the selection
        /// </summary>
        public void ClearSelection()
        {
            // Single mode keeps its selection in SelectedItem and TreeViewSelectedItems only, so
            // its tracked container is deselected directly.
            if (SelectionMode == SelectionMode.Single)
            {
                ClearSelectionApartFrom(null, true);
                return;
            }

            // Nothing is cleared unless both collections are non-empty and hold the same number of
            // entries.
            if (SelectedItems.Count == 0 || TreeViewSelectedItems.Count == 0)
                return;
            
            if (!(SelectedItems.Count == TreeViewSelectedItems.Count))
                return;

            BeginUpdate();

            // Both collections are copied first, so the loop below never enumerates the live
            // collections while the IsSelected changes run.
            List<TreeViewItem> treeItemsToClear = new List<TreeViewItem>();
            foreach (TreeViewItem item in TreeViewSelectedItems.Values)
            {
                treeItemsToClear.Add(item);
            }

            List<object> selectedItems = new List<object>();
            foreach (object item in SelectedItems)
            {
                selectedItems.Add(item);
            }

            // The i-th container is paired with the i-th selected data item by position. This
            // relies on dictionary enumeration order matching the order of SelectedItems.
            for (int i = 0; i < treeItemsToClear.Count; ++i)
            {
                TreeViewItem item = treeItemsToClear[i];
                object data = selectedItems[i];

                item.IsSelected = false;
                // Besides the container, false is also written straight to the source property
                // named by the binding path, when the binding can write back. GetProperty only
                // resolves a plain property name, so a dotted path gives null and is skipped.
                BindingExpression be = item.GetBindingExpression(TreeViewItem.IsSelectedProperty);
                if (be != null && be.ParentBindingBase != null)
                {
                    Binding b = be.ParentBindingBase as Binding;
                    if (b.Mode == BindingMode.TwoWay || b.Mode == BindingMode.OneWayToSource)
                    {
                        PropertyPath path = b.Path;
                        PropertyInfo pi = data.GetType().GetProperty(path.Path);
                        if (pi != null)
                        {
                            pi.SetValue(data, false, null);
                        }
                    }
                }
            }

            // The temporary lists are cleared after both selection collections are emptied.
            SelectedItems.Clear();
            TreeViewSelectedItems.Clear();
            treeItemsToClear.Clear();
            selectedItems.Clear();

            EndUpdate();
        }
    }
}
