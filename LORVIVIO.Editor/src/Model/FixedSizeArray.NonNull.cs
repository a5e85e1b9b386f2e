using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Represents a fixed size array class that throws exceptions if null is trying to be used.
    /// </summary>
    /// <typeparam name="T">
    /// The type of objects that are in the collection.
    /// </typeparam>
    [DebuggerDisplay("Count = {Count} | Capacity = {Length}")]
    public class NonNullFixedSizeArray<T> : FixedSizeArray<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullFixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="capacity">
        /// The capacity of this array.
        /// </param>
        public NonNullFixedSizeArray(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullFixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="capacity">
        /// The capacity of this array.
        /// </param>
        public NonNullFixedSizeArray(IUndoEngineProvider undoProvider, int capacity)
            : base(undoProvider, capacity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullFixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="collection">
        /// The collection that the new array should be built from.
        /// </param>
        public NonNullFixedSizeArray(IEnumerable<T> collection)
            : base(collection)
        {
            // The base constructor copies first; this then rejects any null element found in the
            // copy.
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
        /// Initializes a new instance of the <see cref="NonNullFixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="collection">
        /// The collection that the new array should be built from.
        /// </param>
        public NonNullFixedSizeArray(IUndoEngineProvider undoProvider, IEnumerable<T> collection)
            : base(undoProvider, collection)
        {
            // Same check as the constructor without an undo provider.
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
            // FixedSizeArray calls this hook after inserting, so a null item is already stored
            // when the exception is thrown.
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
            if (newItem == null)
            {
                throw new ArgumentNullException();
            }

            // Reached only when the replacement is non-null.
            base.OnItemReplaced(newItem, oldItem, index);
        }
    }
}
