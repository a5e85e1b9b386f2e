using System;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a collection of icon source objects that are all used to generate a resulting per pixel
    /// optimised source for display.
    /// </summary>
    public class IconSourceCollection : Collection<IconSource>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IconSourceCollection"/> class.
        /// </summary>
        internal IconSourceCollection()
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the collection or any of its sources have been invalidated.
        /// </summary>
        internal event EventHandler? SourceOptimizationsChanged;
        #endregion

        #region IList<IconSource> Methods
        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Handlers are removed from every source before clearing. Unlike
            // IconOverlayCollection, changes to membership here raise no event; only a source's
            // optimization change is forwarded.
            foreach (IconSource source in this)
            {
                source.OptimizationsChanged -= this.OnSourceOptimizationsChanged;
            }

            base.ClearItems();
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
            // Each item stays subscribed for exactly as long as it is held. A null item causes an
            // exception here, before anything is inserted.
            item.OptimizationsChanged += this.OnSourceOptimizationsChanged;
            base.InsertItem(index, item);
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
            // The item is unsubscribed while the index still refers to it, which is before the
            // base removal.
            this[index].OptimizationsChanged -= this.OnSourceOptimizationsChanged;
            base.RemoveItem(index);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element that should be replaced.</param>
        /// <param name="item">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, IconSource item)
        {
            // Swapping the handler from the outgoing item to the incoming one keeps exactly one
            // subscription for each held item.
            this[index].OptimizationsChanged -= this.OnSourceOptimizationsChanged;
            item.OptimizationsChanged += this.OnSourceOptimizationsChanged;
            base.SetItem(index, item);
        }
        #endregion // IList<IconSource> Methods

        #region Event Handling Methods
        /// <summary>
        /// Handles the <see cref="IconSource.OptimizationsChanged"/> event that this collection
        /// subscribes to for each of its item. This is forwarded onto the
        /// <see cref="SourceOptimizationsChanged"/> event.
        /// </summary>
        /// <param name="sender">
        /// The object that raised this event.
        /// </param>
        /// <param name="e">
        /// The event args holding the information about the event; not used.
        /// </param>
        private void OnSourceOptimizationsChanged(object sender, EventArgs e)
        {
            // All item changes are collapsed into one event with the collection as the sender.
            this.SourceOptimizationsChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion // Event Handling Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.IconSourceCollection {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
