using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// Represents a dynamic type-specific data collection of elements that ensures those elements
    /// are always sorted according to a comparer.
    /// </summary>
    /// <typeparam name="T">The type of elements in the collection.</typeparam>
    public class SortedObservableCollection<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged,
        INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Private comparer instance used to order the items inside this collection.
        /// </summary>
        private readonly IComparer<T> _comparer;

        /// <summary>
        /// Private list of items to store in this sorted collection.
        /// </summary>
        private readonly List<T> _internalList;
        #endregion

        /// <summary>
        /// Initialises a new instance of the <see cref="SortedObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="comparer">Optional comparer to sort the items by.</param>
        public SortedObservableCollection(IComparer<T> comparer = null)
            : this(Enumerable.Empty<T>(), comparer)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SortedObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="items">Items to be copied into this collection.</param>
        /// <param name="comparer">Optional comparer to sort the items by.</param>
        public SortedObservableCollection(IEnumerable<T> items, IComparer<T> comparer = null)
        {
            // A null comparer falls back to Comparer<T>.Default. For a T with no ordering, sorting
            // two or more items throws InvalidOperationException.
            if (comparer == null)
            {
                comparer = Comparer<T>.Default;
            }

            _comparer = comparer;
            // The items are copied into a new list, so later changes to the source sequence do not
            // reach this collection. List.Sort is not stable, so items that compare equal may not
            // keep their input order.
            _internalList = items.ToList();
            _internalList.Sort(_comparer);
        }

        #region Events
        /// <summary>
        /// Event that is triggered when the collections contents have changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Event that is triggered when a property of this instance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of elements contained in this collection.
        /// </summary>
        public int Count
        {
            get { return _internalList.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to be gathered or set.</param>
        /// <returns>Returns the element at the specified index.</returns>
        public T this[int index]
        {
            // Writes throw because each item's position is decided only by the comparer.
            get { return _internalList[index]; }
            set
            {
                throw new System.InvalidOperationException("Can't " +
                    "set an item via index for a sorted observable collection.");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds an item to this collection.
        /// </summary>
        /// <param name="item">The object to add to this collection.</param>
        public virtual void Add(T item)
        {
            // BinarySearch returns the bitwise complement of the insertion point when no item
            // compares equal.
            int index = _internalList.BinarySearch(item, _comparer);
            if (index < 0)
            {
                index = ~index;
            }
            else
            {
                // BinarySearch can land anywhere in a run of equal items, so this walks past the
                // whole run. The new item then goes after its equals: adding 2 to [1,2,2,3]
                // inserts at index 3.
                do
                {
                    index += 1;
                } while (index < _internalList.Count && _comparer.Compare(_internalList[index], item) == 0);
            }

            // The list is updated before the events are raised, so handlers see the new contents.
            // The Add event comes before the Count change.
            _internalList.Insert(index, item);
            OnItemAdded(item, index);
            OnPropertyChanged("Count");
        }

        /// <summary>
        /// Removes all items from this collection.
        /// </summary>
        public virtual void Clear()
        {
            _internalList.Clear();
            // Raises one Reset rather than a Remove per item.
            OnCollectionReset();
            OnPropertyChanged("Count");
        }

        /// <summary>
        /// Determines whether this collection contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in this collection.</param>
        /// <returns>True if item is found in this collection; otherwise, false.</returns>
        public bool Contains(T item)
        {
            // IndexOf uses default equality, not the comparer. An item that only compares equal
            // under the comparer is not found.
            return IndexOf(item) >= 0;
        }

        /// <summary>
        /// Copies the elements of this collection to an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional array that is the destination of the elements copied from this
        /// collection.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            _internalList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _internalList.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns></returns>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _internalList.GetEnumerator();
        }

        /// <summary>
        /// Determines the index of a specific item in this collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>
        /// The zero-based index of item if found in this collection; otherwise -1.
        /// </returns>
        public int IndexOf(T item)
        {
            // Linear scan with EqualityComparer<T>.Default; it returns the first match.
            return _internalList.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to this collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert into this collection.</param>
        public void Insert(int index, T item)
        {
            // Positional inserts throw, because Add picks the position.
            throw new System.InvalidOperationException("Can't insert an " +
                "item via index for a sorted observable collection.");
        }

        /// <summary>
        /// Refreshes the sorting order of this collection.
        /// </summary>
        /// <remarks>
        /// If an item in the collection has had a property changed ensure that the sorting order of
        /// the collection is still correct then call this to update the order, removing and
        /// re-inserting the item at the right index into the collection.
        /// </remarks>
        public void Refresh()
        {
            // Maps each item to its position before sorting. ToDictionary throws ArgumentException
            // when two items are equal under default equality, and throws on a null item. Refresh
            // therefore needs distinct, non-null items.
            IDictionary<T, int> indexes =
                _internalList.Select((item, index) => new KeyValuePair<T, int>(item, index)).ToDictionary(
                item => item.Key, item => item.Value);
            // Sorts first, then replays the result as Move events. A listener applying them in
            // order reaches the sorted order.
            _internalList.Sort(_comparer);
            // Positions below i are already settled. An out-of-place item therefore always sits
            // above i, so each move is from currentIndex down to i.
            for (int i = 0; i < _internalList.Count; i++)
            {
                T currentItem = _internalList[i];
                int currentIndex = indexes[currentItem];
                if (currentIndex == i)
                {
                    continue;
                }

                OnItemMoved(currentItem, currentIndex, i);
                // Items tracked in [i, currentIndex) shift up by one. Old [C,A,B] gives Move A 1→0
                // (C becomes 1), then Move B 2→1 (C becomes 2).
                int min = Math.Min(currentIndex, i);
                int max = Math.Max(currentIndex, i);
                // Changes are gathered first, because writing to the dictionary while enumerating
                // it throws.
                IList<Tuple<T, int>> toIncrement = new List<Tuple<T, int>>();
                foreach (KeyValuePair<T, int> index in indexes)
                {
                    if (index.Value >= min && index.Value < max)
                    {
                        toIncrement.Add(Tuple.Create(index.Key, index.Value + 1));
                    }
                }

                // The moved item is outside the shifted range, since max is exclusive. No Count
                // change is raised, because sorting keeps the size.
                indexes[currentItem] = i;
                foreach (Tuple<T, int> newIndex in toIncrement)
                {
                    indexes[newIndex.Item1] = newIndex.Item2;
                }
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific item from this collection.
        /// </summary>
        /// <param name="item">The object to remove from this collection.</param>
        /// <returns>True if item was successfully removed otherwise; false if for example it can't
        /// find it.</returns>
        public virtual bool Remove(T item)
        {
            // Removes only the first item equal under default equality. It returns false and
            // raises nothing when the item is absent.
            int index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            _internalList.RemoveAt(index);
            OnItemRemoved(item, index);
            OnPropertyChanged("Count");
            return true;
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        public virtual void RemoveAt(int index)
        {
            // The item is read before removal so the Remove event can carry it. An out-of-range
            // index throws here, before any change.
            T item = _internalList[index];
            _internalList.RemoveAt(index);
            OnItemRemoved(item, index);
            OnPropertyChanged("Count");
        }

        private void OnCollectionReset()
        {
            // Events are raised synchronously, and only when a handler is attached.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnItemAdded(T item, int index)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            }
        }

        private void OnItemMoved(T item, int originalIndex, int newIndex)
        {
            if (CollectionChanged != null)
            {
                // The Move constructor takes the new index before the old one.
                CollectionChanged(
                    this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, originalIndex));
            }
        }

        private void OnItemRemoved(T item, int index)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    } // LORVIVIO.Editor.View.SortedObservableCollection {T}
} // LORVIVIO.Editor.View {Namespace}
