using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a collection that keeps track of layout items. This is an
    /// abstract class
    /// </summary>
    /// <typeparam name="T">
    /// The type of objects to contain in the collection.
    /// </typeparam>
    public abstract class LayoutCollection<T> : ICollection<T>, IList, INotifyCollectionChanged
        where T : LayoutBase
    {
        #region Fields
        /// <summary>
        /// The generic list that stores the objects in this class.
        /// </summary>
        private readonly List<T> _innerList;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutCollection{T}"/> class.
        /// </summary>
        protected LayoutCollection()
        {
            _innerList = new List<T>();
        }
        #endregion

        /// <summary>
        /// Raised after the inner list has changed, so handlers reading the collection see the new
        /// state. Handlers run on the calling thread, and the collection does no locking of its
        /// own.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #region Properties
        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count
        {
            get { return _innerList.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // The collection itself is the lock object, but nothing in this class takes that lock.
            get { return this; }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the element to get or set.
        /// </param>
        /// <returns>
        /// The element at the specified index.
        /// </returns>
        public T this[int index]
        {
            get
            {
                return _innerList[index];
            }
            set
            {
                SetItem(index, value);
            }
        }

        object IList.this[int index]
        {
            get
            {
                return _innerList[index];
            }
            set
            {
                // The pattern fails for null as well as for other types, so null cannot be stored
                // through the non-generic indexer.
                if (value is T layout)
                {
                    SetItem(index, layout);
                    return;
                }

                throw new ArgumentException();
            }
        }
        #endregion

        /// <summary>
        /// Adds an object to the end of the collection.
        /// </summary>
        /// <param name="layout">
        /// The object to add to the collection.
        /// </param>
        public void Add(T layout)
        {
            // Appending goes through Insert, so Add raises the same Add event with the index the
            // item landed at. With three items already held, that index is 3.
            int index = Count;

            Insert(index, layout);
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public void Clear()
        {
            _innerList.Clear();

            // A Reset event is raised even when the collection was already empty, so listeners
            // must re-read the whole collection.
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Determines whether an element is in the collection.
        /// </summary>
        /// <param name="layout">
        /// The object to locate in the collection.
        /// </param>
        /// <returns>
        /// True if layout is found in the collection; otherwise, false.
        /// </returns>
        public bool Contains(T layout)
        {
            return _innerList.Contains(layout);
        }

        /// <summary>
        /// Copies the entire collection to a compatible one-dimensional array,
        /// starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional array that is the destination of the
        /// elements copied from the collection.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            _innerList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator"/> that can be used to iterate through
        /// the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which item should be inserted.
        /// </param>
        /// <param name="layout">
        /// The object to insert.
        /// </param>
        public void Insert(int index, T layout)
        {
            _innerList.Insert(index, layout);

            OnCollectionChanged(NotifyCollectionChangedAction.Add, layout, index);
        }

        /// <summary>
        /// Moves an element within the collection from one index to another.
        /// </summary>
        /// <param name="oldIndex">
        /// The zero based index position of the item to move.
        /// </param>
        /// <param name="newIndex">
        /// The zero based index position to where the item should be moved.
        /// </param>
        public void Move(int oldIndex, int newIndex)
        {
            // newIndex is a position in the list after the item has been taken out, so it must be
            // less than Count. Moving A from 0 to 2 in [A, B, C] gives [B, C, A].
            T layout = this[oldIndex];

            _innerList.RemoveAt(oldIndex);
            _innerList.Insert(newIndex, layout);

            OnCollectionChanged(
                NotifyCollectionChangedAction.Move, layout, newIndex, oldIndex);
        }

        public bool Remove(T layout)
        {
            // Duplicates are allowed, and only the first equal item is removed. A missing item
            // returns false and raises no event.
            int index = _innerList.IndexOf(layout);

            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the element to remove.
        /// </param>
        public void RemoveAt(int index)
        {
            // The item is read before removal so the Remove event can carry it.
            T item = _innerList[index];
            _innerList.RemoveAt(index);

            OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }

        /// <summary>
        /// Removes all existing elements and registers the passed in objects as
        /// all element in the collection.
        /// </summary>
        /// <param name="layouts">
        /// A list of objects to add to the cleared collection.
        /// </param>
        public void Reset(T[] layouts)
        {
            // All replaced items are reported as one Reset event, with no per-item Remove or Add
            // events.
            _innerList.Clear();
            _innerList.AddRange(layouts);

            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        int IList.Add(object value)
        {
            // Values that are not T, including null, are not added. The method returns -1 instead
            // of throwing.
            if (value is T layout)
            {
                int index = Count;
                Insert(index, layout);
                return index;
            }

            return -1;
        }

        bool IList.Contains(object value)
        {
            if (value is T layout)
            {
                return _innerList.Contains(layout);
            }

            return false;
        }

        void ICollection.CopyTo(Array array, int arrayIndex)
        {
            // Only a T[] is accepted. An object[] or any other array type throws, even if its
            // elements could hold the items.
            if (array is T[] layoutArray)
            {
                CopyTo(layoutArray, arrayIndex);
                return;
            }

            throw new ArgumentException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        int IList.IndexOf(object value)
        {
            if (value is T layout)
            {
                return _innerList.IndexOf(layout);
            }

            return -1;
        }

        void IList.Insert(int index, object value)
        {
            if (value is T layout)
            {
                Insert(index, layout);
                return;
            }

            throw new ArgumentException();
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item, index));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object item, int index)
        {
            // NotifyCollectionChangedEventArgs takes the new item before the old one for Replace,
            // so the order here is the reverse of this method's parameters.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item, oldItem, index));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, T item, int index, int oldIndex)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
        }

        void IList.Remove(object value)
        {
            // Values that are not T, including null, are ignored without any error.
            if (value is T layout)
            {
                Remove(layout);
            }
        }

        private void SetItem(int index, T item)
        {
            // The old value is captured first so the Replace event can report both items.
            T oldItem = _innerList[index];

            _innerList[index] = item;

            OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldItem, item, index);
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutCollection {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
