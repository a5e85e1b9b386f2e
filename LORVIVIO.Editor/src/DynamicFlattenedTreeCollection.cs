using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a collection that takes the hierarchy of the specified items and flattens it while still allowing the children of collapsed 
    /// items to be dynamically changed.
    /// </summary>
    public class DynamicFlattenedTreeCollection<T> : ObservableCollection<T>
        where T : IDynamicFlattenedTreeItem<T>
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="RootItems"/> property.
        /// </summary>
        private readonly ObservableCollection<T> _rootItems;

        /// <summary>
        /// A collection that maintains a lookup between each flatten item in the collection and its indexed position in the collection.
        /// </summary>
        private readonly IDictionary<T, int> _itemIndexLookup = new Dictionary<T, int>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DynamicFlattenedTreeCollection{T}"/> class.
        /// </summary>
        /// <param name="rootItems">The collection of items that the flattened collection will represent.</param>
        public DynamicFlattenedTreeCollection(ObservableCollection<T> rootItems)
        {
            if (rootItems == null)
            {
                throw new ArgumentNullException("rootItems");
            }

            this._rootItems = rootItems;
            // Weak event manager so the flattened view does not keep the root collection or its
            // items alive.
            CollectionChangedEventManager.AddHandler(this._rootItems, this.ItemsChanged);
            this.AddItems(rootItems);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds each items in the specified collection to the flattened collection.
        /// </summary>
        /// <param name="items">The collection of items to add.</param>
        private void AddItems(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                AddItem(item);
            }
        }

        /// <summary>
        /// Adds the specified item at its calculated position.
        /// </summary>
        /// <param name="item">The item to add.</param>
        private void AddItem(T item)
        {
            // Previous siblings and the parent must already be present, since the index is derived
            // from the last visible item before this one.
            int index = this.GetFlattenedIndex(item);
            this.InsertItem(index, item);

            // Shifting the lookup happens after insertion and before children are added, because
            // their positions are computed from this item's index.
            this.TrackItem(index, item);
            PropertyChangedEventManager.AddHandler(item, this.ExpansionStateChanged, "IsExpanded");
            if (item.IsExpanded)
            {
                ReadOnlyObservableCollection<T> children = item.Children;
                if (children != null)
                {
                    CollectionChangedEventManager.AddHandler(children, this.ItemsChanged);
                }

                // Children are added recursively only for expanded items; collapsed children stay
                // out until expansion.
                this.AddItems(item.Children);
            }
        }

        /// <summary>
        /// Updates the lookup variables after a new item has been added.
        /// </summary>
        /// <param name="index">The index the new item has been inserted at.</param>
        /// <param name="item">The item that has been added.</param>
        private void TrackItem(int index, T item)
        {
            // Keys are collected first, because changing dictionary values while enumerating it
            // throws.
            ISet<IDynamicFlattenedTreeItem<T>> toUpdate = new HashSet<IDynamicFlattenedTreeItem<T>>();

            foreach (var node in this._itemIndexLookup)
            {
                // Items at or after the insert point move down by one. Example: inserting at 2
                // moves items at 2 and 3 to 3 and 4.
                if (node.Value >= index)
                {
                    toUpdate.Add(node.Key);
                }
            }

            foreach (var node in toUpdate)
            {
                this._itemIndexLookup[(T)node]++;
            }

            this._itemIndexLookup[item] = index;
        }

        /// <summary>
        /// Removes each items in the specified collection to the flattened collection.
        /// </summary>
        /// <param name="items">The collection of items to remove.</param>
        private void RemoveItems(IEnumerable<T> items)
        {
            // Removed in reverse so later siblings go first; each removal then only shifts items
            // above it.
            foreach (T item in items.Reverse())
            {
                this.RemoveItem(item);
            }
        }

        /// <summary>
        /// Takes in the item that is going to be removed and removes it along with and of its children that are part of the flattened matrix are also removed.
        /// </summary>
        /// <param name="item">The root item that is going to be removed.</param>
        private void RemoveItem(T item)
        {
            // Descendants are removed before the item so that none remain orphaned in the flat
            // list.
            if (item.IsExpanded)
            {
                this.RemoveItems(item.Children);
                
                ReadOnlyObservableCollection<T> children = item.Children;
                if (children != null)
                {
                    CollectionChangedEventManager.RemoveHandler(children, this.ItemsChanged);
                }
            }

            PropertyChangedEventManager.RemoveHandler(item, this.ExpansionStateChanged, "IsExpanded");

            // An item not present is ignored, so removing it twice is harmless.
            int index = base.IndexOf(item);
            if (index != -1)
            {
                this.RemoveAt(index);
                this.ForgetItem(index, item);
            }
        }

        /// <summary>
        /// Updates the lookup variables after an item has been removed.
        /// </summary>
        /// <param name="index">The index the new item has been removed from.</param>
        /// <param name="item">The item that has been removed.</param>
        private void ForgetItem(int index, T item)
        {
            ISet<T> toUpdate = new HashSet<T>();

            foreach (var node in this._itemIndexLookup)
            {
                // Only items strictly after the removed index shift up by one; the removed item
                // itself is dropped at the end.
                if (node.Value > index)
                {
                    toUpdate.Add(node.Key);
                }
            }

            foreach (var node in toUpdate)
            {
                this._itemIndexLookup[node] -= 1;
            }

            this._itemIndexLookup.Remove(item);
        }

        /// <summary>
        /// Event that is handled when the expansion state of an item has changed.
        /// </summary>
        /// <param name="s">The instance of the object that has sent the event.</param>
        /// <param name="e">Event arguments for the event that has occurred.</param>
        private void ExpansionStateChanged(object s, PropertyChangedEventArgs e)
        {
            // The sender must implement the item interface; any other sender throws
            // InvalidCastException.
            IDynamicFlattenedTreeItem<T> item = (IDynamicFlattenedTreeItem<T>)s;
            if (item.IsExpanded)
            {
                ReadOnlyObservableCollection<T> children = item.Children;
                if (children != null)
                {
                    CollectionChangedEventManager.AddHandler(children, this.ItemsChanged);
                }

                this.AddItems(item.Children);
            }
            else
            {
                this.RemoveItems(item.Children);

                ReadOnlyObservableCollection<T> children = item.Children;
                if (children != null)
                {
                    CollectionChangedEventManager.RemoveHandler(children, this.ItemsChanged);
                }
            }
        }

        /// <summary>
        /// Event that is invoked when the children collection of any the items has changed.
        /// </summary>
        /// <param name="s">The sender.</param>
        /// <param name="e">The event arguments that were passed.</param>
        private void ItemsChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            // Children arrive as ReadOnlyObservableCollection and roots as ObservableCollection;
            // both implement IList<T>, so senders that do not are ignored.
            if (!(s is IList<T>))
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.AddListItems(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    this.RemoveListItems(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    this.RemoveListItems(e.OldItems);
                    this.AddListItems(e.NewItems);
                    break;
                // Reset carries no item lists, so the collection cannot tell what to remove and
                // throws; source collections must not be cleared.
                case NotifyCollectionChangedAction.Reset:
                    // Move is also rejected by the default case.
                    throw new NotSupportedException("Reset events not supported.");
                default:
                    throw new NotSupportedException("Action not supported");
            }
        }

        /// <summary>
        /// Adds each of the items in the specified collection.
        /// </summary>
        /// <param name="items">The collection.</param>
        private void AddListItems(IList items)
        {
            foreach (T item in items)
            {
                this.AddItem(item);
            }
        }

        /// <summary>
        /// Removes each of the items in the specified collection.
        /// </summary>
        /// <param name="items">The collection.</param>
        private void RemoveListItems(IList items)
        {
            foreach (T item in items)
            {
                this.RemoveItem(item);
            }
        }

        /// <summary>
        /// Using an algorithm, work out which index the specified item should be inserted in.
        /// </summary>
        /// <param name="item">The item in question.</param>
        /// <returns>The index the item should be inserted at.</returns>
        private int GetFlattenedIndex(T item)
        {
            // A first child goes straight after its parent, a first root at index 0, and otherwise
            // after the last visible descendant of the previous sibling.
            T previousItem = this.FindPreviousItem(item);
            if (previousItem == null)
            {
                return 0;
            }

            return (this._itemIndexLookup[previousItem] + 1);
        }

        /// <summary>
        /// Finds the item that the specified item should be place after.
        /// </summary>
        /// <param name="item">The item in question.</param>
        /// <returns>The item that the specified item should be place after; otherwise, null.</returns>
        private T FindPreviousItem(T item)
        {
            T parent = item.Parent;
            IReadOnlyList<T> siblings =
                parent == null ? this._rootItems : (IReadOnlyList<T>)parent.Children;

            int ownIndex = this.IndexOfItem(siblings, item);
            // An item missing from its sibling list gets -1 here, and siblings[-2] then throws.
            if (ownIndex == 0)
            {
                // We are the first child
                return parent;
            }
            else
            {
                // We follow the last nested child of our predecessor
                T previousChild = siblings[ownIndex - 1];
                return FindLastDescendent(previousChild);
            }
        }

        /// <summary>
        /// Finds the last descendent of the specified item; If the specified item does not have any expanded
        /// children it will return the specified item.
        /// </summary>
        /// <param name="item">The item whose last descendent is wanted.</param>
        /// <returns>The last expanded descendent of the item, or the item itself.</returns>
        private T FindLastDescendent(T item)
        {
            // Only expanded children are visible in the flat list, so the search stops at a
            // collapsed item.
            if (item.IsExpanded && item.Children.Any())
            {
                return FindLastDescendent(item.Children.Last());
            }
            else
            {
                return item;
            }
        }

        private int IndexOfItem(IEnumerable<T> list, T item)
        {
            int index = 0;
            foreach (T child in list)
            {
                // object.Equals, so an item type's own equality decides the match.
                if (Equals(child, item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }
        #endregion
    }
}
