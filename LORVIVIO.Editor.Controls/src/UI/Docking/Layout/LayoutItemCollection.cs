using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Child list of a LayoutItemParent. Every public change checks the item against the owner,
    /// keeps Parent in step and calls the owner's OnChildrenChanged.
    /// </summary>
    public class LayoutItemCollection : Collection<LayoutItem>
    {
        #region Fields
        private readonly LayoutItemParent _owner;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutItemCollection"/> class.
        /// </summary>
        public LayoutItemCollection(LayoutItemParent owner)
        {
            _owner = owner;
        }
        #endregion

        public void AddRange(IEnumerable<LayoutItem> items)
        {
            foreach (LayoutItem item in items)
            {
                Add(item);
            }
        }

        internal void Resolve(HashSet<string> identifiers)
        {
            // Snapshots and empties the list without going through the public clear path, so no
            // notification fires and no Parent is cleared. Each child is then resolved and
            // re-added in its original order.
            foreach (LayoutItem child in CopyAndClear())
            {
                Resolve(child, identifiers);
            }
        }

        /// <summary>
        /// Clears the items in the collection. This handles unsetting the <see cref="Parent"/>
        /// property for all the layout items being removed.
        /// </summary>
        protected override void ClearItems()
        {
            // The owner is notified once for the whole clear, not once per child.
            foreach (LayoutItem child in CopyAndClear())
            {
                child.Parent = null;
            }

            OnCollectionChanged();
        }

        /// <summary>
        /// Insert the item at the specified index. This handles setting the
        /// <see cref="Parent"/> property for the layout item being added.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which item should be inserted.
        /// </param>
        /// <param name="item">
        /// The object to insert.
        /// </param>
        protected override void InsertItem(int index, LayoutItem item)
        {
            if (item == null)
            {
                throw new InvalidOperationException("Collection item cannot be null");
            }

            // Both checks run before the list is touched, so a rejected item leaves the collection
            // unchanged.
            if (!_owner.IsChildAllowed(item))
            {
                throw new InvalidOperationException("Invalid item added.");
            }

            base.InsertItem(index, item);
            // Parent is set only after the insert has succeeded.
            item.Parent = _owner;
            OnCollectionChanged();
        }

        /// <summary>
        /// Removes the item at the specified index. This handles setting the
        /// <see cref="Parent"/> property of the item being removed to null.
        /// </summary>
        /// <param name="index">
        /// he zero-based index of the element to remove.
        /// </param>
        protected override void RemoveItem(int index)
        {
            // Read first, because after removal the index no longer refers to this child.
            LayoutItem child = this[index];
            base.RemoveItem(index);
            child.Parent = null;
            OnCollectionChanged();
        }

        /// <summary>
        /// Replaces the element at the specified index. This handles setting the
        /// <see cref="Parent"/> property for the old item to null and the new item
        /// to the owner of this collection.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the element to replace.
        /// </param>
        /// <param name="item">
        /// The new value for the element at the specified index.
        /// </param>
        protected override void SetItem(int index, LayoutItem item)
        {
            if (item == null)
            {
                throw new InvalidOperationException("Collection item cannot be null");
            }

            if (!_owner.IsChildAllowed(item))
            {
                throw new InvalidOperationException("Invalid element added to ViewGroup");
            }

            LayoutItem oldItem = this[index];
            base.SetItem(index, item);

            oldItem.Parent = null;
            item.Parent = _owner;
            OnCollectionChanged();
        }

        private LayoutItem[] CopyAndClear()
        {
            LayoutItem[] cachedItems = new LayoutItem[Count];
            CopyTo(cachedItems, 0);
            // base.ClearItems bypasses the override, so neither Parent nor OnChildrenChanged is
            // touched here. The callers handle that.
            base.ClearItems();

            return cachedItems;
        }

        private void OnCollectionChanged()
        {
            _owner.OnChildrenChanged();
        }

        /// <param name="identifiers">
        /// A hash set that stores the document and tool window ids that have
        /// been added to the view model already. If one of these ids has already
        /// been added we don't add the additional occurrence.
        /// </param>
        private void Resolve(LayoutItem item, HashSet<string> identifiers)
        {
            // A child may resolve to null, meaning it is dropped. It may also resolve to itself or
            // to a different item, such as a wrapping group or a promoted grandchild.
            LayoutItem resolvedItem = item.Resolve(_owner, identifiers);
            if (resolvedItem != null)
            {
                resolvedItem.Parent = _owner;
                // base.InsertItem skips the owner check and the change notification.
                base.InsertItem(Count, resolvedItem);
            }
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutItemCollection {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
