using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented, represents a collection that throws exceptions if null is trying to be used.
    /// </summary>
    /// <typeparam name="T">
    /// The type of objects that are in the collection.
    /// </typeparam>
    [DebuggerDisplay("Count = {Count}")]
    public class NonNullModelCollection<T> : ModelCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelCollection{T}"/> class.
        /// </summary>
        public NonNullModelCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelCollection{T}"/> class.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        public NonNullModelCollection(IUndoEngineProvider undoProvider)
            : base(undoProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NonNullModelCollection&lt;T&gt; class that is empty and has
        /// the specified initial capacity.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="capacity">
        /// The number of elements that the new list can initially store.
        /// </param>
        public NonNullModelCollection(IUndoEngineProvider undoProvider, int capacity)
            : base(undoProvider, capacity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NonNullModelCollection&lt;T&gt; class that contains the
        /// elements of the specified collection.
        /// </summary>
        /// <param name="collection">
        /// The collection whose elements are copied to the new list.
        /// </param>
        public NonNullModelCollection(IEnumerable<T> collection)
            : base(collection)
        {
            // The base constructor has already copied the items, so this scan rejects nulls after
            // construction rather than before.
            using (IEnumerator<T> collector = this.GetEnumerator())
            {
                while (collector.MoveNext())
                {
                    if (collector.Current == null)
                    {
                        // Throwing here aborts construction, so a collection holding nulls is
                        // never returned to the caller.
                        throw new ArgumentNullException();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the NonNullModelCollection&lt;T&gt; class that contains the
        /// elements of the specified collection.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="collection">
        /// The collection whose elements are copied to the new list.
        /// </param>
        public NonNullModelCollection(IUndoEngineProvider undoProvider, IEnumerable<T> collection)
            : base(undoProvider, collection)
        {
            // Same post-copy scan as the constructor without an undo provider.
            using (IEnumerator<T> collector = this.GetEnumerator())
            {
                while (collector.MoveNext())
                {
                    if (collector.Current == null)
                    {
                        throw new ArgumentNullException();
                    }
                }
            }
        }

        /// <summary>
        /// When implemented allows derived classes to do something in response to data being added to
        /// the collection.
        /// </summary>
        /// <param name="item">
        /// The item that has been added to the collection.
        /// </param>
        /// <param name="index">
        /// The index at which the item was added to the collection.
        /// </param>
        protected override void OnItemAdded(object item, int index)
        {
            // The rejection happens in the hook, which the base collection calls after the insert.
            if (item == null)
            {
                throw new ArgumentNullException();
            }

            base.OnItemAdded(item, index);
        }

        /// <summary>
        /// When implemented allows derived classes to know that an item has been replaced in the
        /// collection.
        /// </summary>
        /// <param name="newItem">
        /// The item that has been placed in the collection.
        /// </param>
        /// <param name="oldItem">
        /// The item that has been replaced in the collection.
        /// </param>
        /// <param name="index">
        /// The index of the replaced item.
        /// </param>
        protected override void OnItemReplaced(object newItem, object oldItem, int index)
        {
            // Only the incoming item is checked; the old item may have been anything.
            if (newItem == null)
            {
                throw new ArgumentNullException();
            }

            base.OnItemReplaced(newItem, oldItem, index);
        }

        /// <summary>
        /// When implemented allows derived classes to do something in response to data being added to
        /// the collection.
        /// </summary>
        /// <param name="items">
        /// The items that have been added to the collection.
        /// </param>
        /// <param name="index">
        /// The index at which the item was added to the collection.
        /// </param>
        protected override void OnItemsAdded(IEnumerable<T> items, int index)
        {
            // The whole range is scanned before the base is notified, so one null anywhere stops
            // the notification for every item.
            foreach (T item in items)
            {
                if (item == null)
                {
                    throw new ArgumentNullException();
                }
            }

            base.OnItemsAdded(items, index);
        }
    }
}
