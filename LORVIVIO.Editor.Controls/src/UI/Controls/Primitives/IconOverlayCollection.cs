using System;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a collection of icon source objects that are all used when an overlay
    /// visualisation is created.
    /// </summary>
    public class IconOverlayCollection : Collection<IconSource>
    {
        #region Events
        /// <summary>
        /// Occurs when the collection or any of its sources have been invalidated.
        /// </summary>
        internal event EventHandler? Invalidated;
        #endregion

        #region IList<IconSource> Methods
        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Every source has its handler removed before the items are dropped, so a cleared
            // collection no longer receives or forwards their invalidations.
            foreach (IconSource source in this)
            {
                source.VisualInvalidated -= OnSourceVisualInvalidated;
            }

            base.ClearItems();
            this.OnItemsChanged();
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which the item should be inserted.</param>
        /// <param name="item">The item to insert.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// The index is less than zero or more than one greater than the number of elements in the collection.
        /// </exception>
        protected override void InsertItem(int index, IconSource item)
        {
            // Handlers are attached before the base insert. Removal takes them off again, so each
            // item is subscribed exactly once while it is in the collection. An item added twice
            // is subscribed twice and raises Invalidated twice.
            item.VisualInvalidated += OnSourceVisualInvalidated;
            base.InsertItem(index, item);
            this.OnItemsChanged();
        }

        /// <summary>
        /// Removes the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element that should be removed.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// The index is less than zero or greater than the number of elements in the collection.
        /// </exception>
        protected override void RemoveItem(int index)
        {
            // The item has to be read and unsubscribed before the base removal, because afterwards
            // the index no longer points to it.
            this[index].VisualInvalidated -= OnSourceVisualInvalidated;
            base.RemoveItem(index);
            this.OnItemsChanged();
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element that should be replaced.</param>
        /// <param name="item">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, IconSource item)
        {
            // The outgoing item is unsubscribed and the incoming one subscribed. Setting the same
            // instance again leaves it subscribed once.
            this[index].VisualInvalidated -= OnSourceVisualInvalidated;
            item.VisualInvalidated += OnSourceVisualInvalidated;
            base.SetItem(index, item);
            this.OnItemsChanged();
        }
        #endregion // IList<IconSource> Methods

        #region Event Handling Methods
        /// <summary>
        /// Raises the <see cref="Invalidated"/> event.
        /// </summary>
        private void OnItemsChanged()
        {
            this.Invalidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the <see cref="IconSource.VisualInvalidated"/> event that this collection
        /// subscribes to.
        /// </summary>
        /// <param name="sender">
        /// The object that raised this event.
        /// </param>
        /// <param name="e">
        /// A <see cref="System.EventArgs"/> that has been sent with this event.
        /// </param>
        private void OnSourceVisualInvalidated(object sender, EventArgs e)
        {
            // A change inside any source is reported with the collection as the sender, not the
            // source itself.
            this.Invalidated?.Invoke(this, EventArgs.Empty);
        }
        #endregion // Event Handling Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.IconOverlayCollection {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
