using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Exceptions;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Represents a fixed size array class.
    /// </summary>
    /// <typeparam name="T">
    /// The type of objects that are in the collection.
    /// </typeparam>
    [DebuggerDisplay("Count = {Count} | Capacity = {Length}")]
    public class FixedSizeArray<T> :
        NotifyPropertyChangedBase,
        IModelCollection<T>,
        IList<T>,
        IModelCollection,
        INotifyCollectionChanged,
        INotifyPropertyChanged,
        IUndoEngineContainerProvider,
        ICloneable,
        IReadOnlyList<T>,
        IFixedSizeArray,
        ICollection,
        IList
    {
        /// <summary>
        /// The internal list that is the backbone of this class.
        /// </summary>
        private readonly ModelCollection<T> _internalList;

        /// <summary>
        /// An object that can be used to synchronize access to the System.Collections.IList object.
        /// </summary>
        [NonSerialized]
        private object _syncRoot;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="capacity">
        /// The capacity of this array.
        /// </param>
        public FixedSizeArray(int capacity)
        {
            // A negative capacity wraps to a very large unsigned value, so no overflow check will
            // ever trip.
            this.Capacity = (uint)capacity;
            this._internalList = new ModelCollection<T>();
            this._internalList.CollectionChanged += this.OnCollectionChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="capacity">
        /// The capacity of this array.
        /// </param>
        public FixedSizeArray(IUndoEngineProvider undoProvider, int capacity)
        {
            this.Capacity = (uint)capacity;
            // Here capacity also presizes the inner list; the other int constructor does not.
            this._internalList = new ModelCollection<T>(undoProvider, capacity);
            this._internalList.CollectionChanged += this.OnCollectionChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="collection">
        /// The collection that the new array should be built from.
        /// </param>
        public FixedSizeArray(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                // Null is rejected before Count() is called on it.
                throw new SmartArgumentNullException(() => collection);
            }

            // Count() and the copy made by ModelCollection each enumerate the sequence, so a
            // one-shot or changing sequence can leave Capacity out of step with the contents.
            this.Capacity = (uint)collection.Count();
            this._internalList = new ModelCollection<T>(collection);
            // Forwarding inner collection events makes this array the sender seen by listeners.
            this._internalList.CollectionChanged += this.OnCollectionChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeArray{T}"/> class.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="collection">
        /// The collection that the new array should be built from.
        /// </param>
        public FixedSizeArray(IUndoEngineProvider undoProvider, IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new SmartArgumentNullException(() => collection);
            }

            this.Capacity = (uint)collection.Count();
            this._internalList = new ModelCollection<T>(undoProvider, collection);
            this._internalList.CollectionChanged += this.OnCollectionChanged;
        }

        /// <summary>
        /// Occurs when items get added or removed, or when the whole list is refreshed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #region Properties
        /// <summary>
        /// Gets the number of elements contained in the LORVIVIO.Editor.Model.FixedSizeArray&lt;T&gt;.
        /// </summary>
        public int Count
        {
            get { return this._internalList.Count; }
        }

        /// <summary>
        /// Gets the LORVIVIO.Editor.UndoEngine instance this model collection is attached to or null if
        /// there is no instance.
        /// </summary>
        public IUndoEngineProvider UndoEngineProvider
        {
            get { return this._internalList.UndoEngineProvider; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IList"/> has a fixed size or not.
        /// </summary>
        /// <returns>
        /// True if the <see cref="IList"/> has a fixed size; otherwise, false.
        /// </returns>
        public bool IsFixedSize
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the LORVIVIO.Editor.Model.FixedSizeArray&lt;T&gt; is read-only.
        /// </summary>
        /// <returns>
        /// True if the LORVIVIO.Editor.Model.FixedSizeArray&lt;T&gt; is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the length of this array, which is its capacity.
        /// </summary>
        public int Length
        {
            // Length reports Capacity, not how many items are stored; Count gives that.
            get { return (int)this.Capacity; }
        }

        /// <summary>
        /// Gets the maximum number of elements that this array can support.
        /// </summary>
        public uint Capacity { get; }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the System.Collections.IList object.
        /// </summary>
        /// <returns>
        /// An object that can be used to synchronize access to the <see cref="IList"/>.
        /// </returns>
        public object SyncRoot
        {
            get
            {
                if (this._syncRoot == null)
                {
                    // Only the first thread's object is kept, so every caller sees the same sync
                    // root even under a race.
                    Interlocked.CompareExchange(ref this._syncRoot, new object(), null);
                }

                return this._syncRoot;
            }
        }

        /// <summary>
        /// Gets a value indicating whether access to the System.Collections.ICollection is synchronized
        /// (thread safe).
        /// </summary>
        /// <returns>
        /// Returns false always due to the way we have to lock elements in the view model rather than the
        /// internal list.
        /// </returns>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the <see cref="UndoEngine"/> instance this object is attached to if there is one.
        /// </summary>
        protected virtual UndoEngine UndoEngine
        {
            get { return this.UndoEngineProvider?.UndoEngine; }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        public virtual T this[int index]
        {
            get { return this._internalList[index]; }
            // Setting by index goes through Replace, so the replace hook and property notification
            // fire.
            set { this.Replace(index, value); }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        object IList.this[int index]
        {
            get { return this._internalList[index]; }
            set { this.Replace(index, (T)value); }
        }
        #endregion

        /// <summary>
        /// Implicit conversion operator to convert the specified array to a model collection with the
        /// same type of items.
        /// </summary>
        /// <param name="source">
        /// The array that is to be converted into a model collection.
        /// </param>
        public static implicit operator FixedSizeArray<T>(T[] source)
        {
            return new FixedSizeArray<T>(source);
        }

        /// <summary>
        /// Clones the fixed size array and all necessary underlying data items that are required and
        /// return the new copy of the collection.
        /// </summary>
        /// <returns>
        /// A new copy of this collection.
        /// </returns>
        public object Clone()
        {
            IModelCollection<T> clone =
                Activator.CreateInstance(this.GetType(), (int)this.Capacity) as IModelCollection<T>;

            if (this.Count == 0)
            {
                return clone;
            }

            // The type check uses only the first item, so a null first item or mixed element types
            // decide the path for every item.
            T item = this.FirstOrDefault();
            Type typeOfT = typeof(T);
            // Value types and strings are copied as they are, since copying them by value is
            // enough.
            if (typeOfT.IsValueType || typeOfT == typeof(string))
            {
                foreach (T clonedItem in this)
                {
                    ((ICollection<T>)clone).Add(clonedItem);
                }
            }
            else if (item is ICloneable)
            {
                foreach (T clonedItem in this)
                {
                    // Null items are copied as null; calling Clone on them would throw.
                    if (clonedItem == null)
                    {
                        ((ICollection<T>)clone).Add(clonedItem);
                    }
                    else
                    {
                        ICloneable cloner = clonedItem as ICloneable;
                        ((ICollection<T>)clone).Add((T)cloner.Clone());
                    }
                }
            }
            else
            {
                // Also thrown when the first item is null, even if T itself implements ICloneable.
                throw new System.NotSupportedException(
                    "Type " + typeOfT.Name + " is not ICloneable. Clone is not supported on this type");
            }

            if (item is IUndoEngineContainerProvider)
            {
                foreach (T subItem in clone)
                {
                    IUndoEngineContainerProvider container = subItem as IUndoEngineContainerProvider;
                    // Each cloned item is attached to the clone's provider, which is null for a
                    // clone built from the capacity-only constructor.
                    container?.SetUndoEngineProvider(clone.UndoEngineProvider);
                }
            }

            return clone;
        }

        /// <summary>
        /// Determines whether the System.Collections.Generic.ICollection&lt;T&gt; contains a specific
        /// value.
        /// </summary>
        /// <param name="item">
        /// The object to locate in the System.Collections.Generic.ICollection&lt;T&gt;.
        /// </param>
        /// <returns>
        /// True if item is found in the System.Collections.Generic.ICollection&lt;T&gt;; otherwise,
        /// false.
        /// </returns>
        public bool Contains(T item)
        {
            return this._internalList.Contains(item);
        }

        /// <summary>
        /// Determines whether the System.Collections.IList contains a specific value.
        /// </summary>
        /// <param name="value">
        /// The object to locate in the System.Collections.IList.
        /// </param>
        /// <returns>
        /// True if the System.Object is found in the System.Collections.IList; otherwise, false.
        /// </returns>
        bool IList.Contains(object value)
        {
            // A value that is not a T throws an invalid cast here instead of returning false.
            return this._internalList.Contains((T)value);
        }

        /// <summary>
        /// Copies the elements of the System.Collections.Generic.ICollection&lt;T&gt; to an System.Array,
        /// starting at a particular System.Array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional System.Array that is the destination of the elements copied from
        /// System.Collections.Generic.ICollection&lt;T&gt;. The System.Array must have zero-based
        /// indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            this._internalList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Copies the elements of the System.Collections.ICollection to an System.Array, starting at a
        /// specific System.Array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional System.Array that is the destination of the elements copied from
        /// System.Collections.ICollection. The System.Array must have zero-based indexing.
        /// </param>
        /// <param name="index">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Return the element at the supplied index.
        /// </summary>
        /// <param name="index">
        /// The index to look up the element for.
        /// </param>
        /// <returns>
        /// The element at the specified point in the collection.
        /// </returns>
        public object ElementAt(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Overrides the function to decide whether or not the specified object is equal to this
        /// instance.
        /// </summary>
        /// <param name="other">
        /// The other object to compare against.
        /// </param>
        /// <returns>
        /// True if the specified object is equal to this instance; otherwise false.
        /// </returns>
        public override bool Equals(object other)
        {
            FixedSizeArray<T> list = other as FixedSizeArray<T>;
            if (list == null)
            {
                return false;
            }

            // Reached only after the null and type check, so comparing with itself still returns
            // true.
            if ((object)this == other)
            {
                return true;
            }

            if (this.Count != list.Count)
            {
                return false;
            }

            // Compares items in order using their own equality.
            return this._internalList.SequenceEqual(list._internalList);
        }

        /// <summary>
        /// Returns the hashcode for this collection.
        /// </summary>
        /// <returns>
        /// A hash code for the current System.Object.
        /// </returns>
        public override int GetHashCode()
        {
            // Takes the inner list's hash, so it need not agree with the item-wise Equals above.
            return this._internalList.GetHashCode();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An enumerator that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return this._internalList.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An System.Collections.IEnumerator object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._internalList.GetEnumerator();
        }

        /// <summary>
        /// Determines the index of a specific item in the System.Collections.Generic.IList&lt;T&gt;.
        /// </summary>
        /// <param name="item">
        /// The object to locate in the System.Collections.Generic.IList&lt;T&gt;.
        /// </param>
        /// <returns>
        /// The index of item if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(T item)
        {
            return this._internalList.IndexOf(item);
        }

        /// <summary>
        /// Determines the index of a specific item in the System.Collections.IList.
        /// </summary>
        /// <param name="value">
        /// The object to locate in the System.Collections.IList.
        /// </param>
        /// <returns>
        /// The index of value if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(object value)
        {
            if (!(value is T))
            {
                throw new ArgumentException(string.Format("{0} should be of type {1}", value, typeof(T)));
            }

            return this.IndexOf((T)value);
        }

        /// <summary>
        /// Moves the specified item from the collection based on the specified start and end indexes.
        /// </summary>
        /// <param name="oldIndex">
        /// The index the item to move is currently in.
        /// </param>
        /// <param name="newIndex">
        /// The index the item is to be moved to.
        /// </param>
        public void Move(int oldIndex, int newIndex)
        {
            this._internalList.Move(oldIndex, newIndex);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Moves the specified item from the collection based on the specified index.
        /// </summary>
        /// <param name="item">
        /// The item to move.
        /// </param>
        /// <param name="newIndex">
        /// The index the item is to be moved to.
        /// </param>
        public void Move(T item, int newIndex)
        {
            this._internalList.Move(item, newIndex);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Replaces the specified old item with the new item.
        /// </summary>
        /// <param name="oldItem">
        /// The item that should be removed.
        /// </param>
        /// <param name="newItem">
        /// The item that should be placed in the old items location.
        /// </param>
        public void Replace(T oldItem, T newItem)
        {
            // A missing oldItem gives index -1, which is then passed straight on to the inner
            // replace.
            int index = this._internalList.IndexOf(oldItem);
            this._internalList.Replace(index, newItem);
            this.OnItemReplaced(newItem, oldItem, index);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Replaces the item at the specified index with the new item.
        /// </summary>
        /// <param name="index">
        /// The index of the item that should be replaced.
        /// </param>
        /// <param name="newItem">
        /// The item that should be placed in the old items location.
        /// </param>
        public void Replace(int index, T newItem)
        {
            T oldItem = this._internalList[index];
            this._internalList.Replace(index, newItem);
            this.OnItemReplaced(newItem, oldItem, index);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Inserts an item to the System.Collections.Generic.IList&lt;T&gt; at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which item should be inserted.
        /// </param>
        /// <param name="items">
        /// The items to insert into the list.
        /// </param>
        public void Insert(int index, IList<T> items)
        {
            // Counts the whole batch ahead, so an insert that would overflow changes nothing; for
            // example Count 3, Capacity 4 and two items throws.
            if ((this.Count + items.Count) > this.Capacity)
            {
                throw new FixedSizeArrayOverflowException("Trying to add items but the array would overflow");
            }

            // Batch inserts do not call OnItemAdded, so the non-null subclass does not check these
            // items.
            this._internalList.Insert(index, items);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Inserts an item to the System.Collections.IList at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which item should be inserted.
        /// </param>
        /// <param name="items">
        /// The items to insert into the list.
        /// </param>
        public void Insert(int index, IList items)
        {
            if ((this.Count + items.Count) > this.Capacity)
            {
                throw new FixedSizeArrayOverflowException("Trying to add items but the array would overflow");
            }

            this._internalList.Insert(index, items);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Inserts an item to the System.Collections.Generic.IList&lt;T&gt; at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which item should be inserted.
        /// </param>
        /// <param name="item">
        /// The object to insert into the System.Collections.Generic.IList&lt;T&gt;.
        /// </param>
        public void Insert(int index, T item)
        {
            // Count equal to Capacity means full; Count can never pass Capacity through these
            // checked paths.
            if (this.Count == this.Capacity)
            {
                throw new FixedSizeArrayOverflowException("Trying to add an item but the array is full");
            }

            this._internalList.Insert(index, item);
            // The hook runs after the insert, so an exception from it leaves the item in place.
            this.OnItemAdded(item, index);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Inserts an item to the System.Collections.IList at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which value should be inserted.
        /// </param>
        /// <param name="value">
        /// The object to insert into the System.Collections.IList.
        /// </param>
        public void Insert(int index, object value)
        {
            if (!(value is T))
            {
                throw new ArgumentException(string.Format("{0} should be of type {1}", value, typeof(T)));
            }

            this.Insert(index, (T)value);
        }

        /// <summary>
        /// Removes the System.Collections.Generic.IList&lt;T&gt; item at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the item to remove.
        /// </param>
        public void RemoveAt(int index)
        {
            this._internalList.RemoveAt(index);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Adds an item to the end of this list.
        /// </summary>
        /// <param name="item">
        /// he object to add to the System.Collections.Generic.ICollection&lt;T&gt;.
        /// </param>
        public void Add(T item)
        {
            if (this.Count == this.Capacity)
            {
                throw new FixedSizeArrayOverflowException("Trying to add an item but the array is full");
            }

            // The index is taken before adding, since the new item lands at the old Count.
            int index = this.Count;
            this._internalList.Add(item);
            this.OnItemAdded(item, index);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Adds an item to the LORVIVIO.Editor.Model.ModelCollection&lt;T&gt;.
        /// </summary>
        /// <param name="item">
        /// The object to add to the LORVIVIO.Editor.Model.ModelCollection&lt;T&gt;.
        /// </param>
        void IModelCollection.Add(object item)
        {
            // Unlike the IList overloads, null is allowed through here, so null items can be added
            // by this path.
            if (item != null && !(item is T))
            {
                throw new ArgumentException(string.Format("{0} should be of type {1}", item, typeof(T)));
            }

            this.Add((T)item);
        }

        /// <summary>
        /// Adds an item to the end of this list.
        /// </summary>
        /// <param name="value">
        /// The object to add to the System.Collections.IList.
        /// </param>
        /// <returns>
        /// The System.Collections.IList index at which the value has been added.
        /// </returns>
        int IList.Add(object value)
        {
            // A null value fails this type check, so this path never adds null.
            if (!(value is T))
            {
                throw new ArgumentException(string.Format("{0} should be of type {1}", value, typeof(T)));
            }

            this.Add((T)value);
            // Add appends at the end, so the new item's index is the new Count less one.
            return this.Count - 1;
        }

        /// <summary>
        /// Adds items to the end of this list.
        /// </summary>
        /// <param name="items">
        /// The collection of items to add.
        /// </param>
        public virtual void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                // A null range is treated as nothing to add rather than an error.
                return;
            }

            // Count() enumerates items once and AddRange enumerates again, so a one-shot sequence
            // can pass the check but add nothing.
            if ((this.Count + items.Count()) > this.Capacity)
            {
                throw new FixedSizeArrayOverflowException("Trying to add items but the array would overflow");
            }

            // Range adds skip OnItemAdded, so subclasses do not see these items individually.
            this._internalList.AddRange(items);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Clears the collection of all elements.
        /// </summary>
        public void Clear()
        {
            this._internalList.Clear();
            this.OnPropertyChange();
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the
        /// System.Collections.Generic.ICollection&lt;T&gt;.
        /// </summary>
        /// <param name="item">
        /// The object to remove from the System.Collections.Generic.ICollection&lt;T&gt;.
        /// </param>
        /// <returns>
        /// True if item was successfully removed from the System.Collections.Generic.ICollection&lt;T&gt;;
        /// otherwise, false. This method also returns false if item is not found in the original
        /// System.Collections.Generic.ICollection&lt;T&gt;.
        /// </returns>
        public bool Remove(T item)
        {
            bool result = this._internalList.Remove(item);
            // The change is notified even when nothing was removed.
            this.OnPropertyChange();
            return result;
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the System.Collections.IList.
        /// </summary>
        /// <param name="value">
        /// The object to remove from the System.Collections.IList.
        /// </param>
        public void Remove(object value)
        {
            if (!(value is T))
            {
                throw new ArgumentException(string.Format("{0} should be of type {1}", value, typeof(T)));
            }

            this.Remove((T)value);
        }

        /// <summary>
        /// Removes the specified number of items that exist at then specified starting index.
        /// </summary>
        /// <param name="index">
        /// The start index at which the items should be removed from.
        /// </param>
        /// <param name="count">
        /// The number of items to remove from the collection.
        /// </param>
        public virtual void RemoveRange(int index, int count)
        {
            // A zero or negative count returns early and raises no notification.
            if (count <= 0)
            {
                return;
            }

            this._internalList.RemoveRange(index, count);
            this.OnPropertyChange();
        }

        /// <summary>
        /// Sets the element at the specified index.
        /// </summary>
        /// <param name="index">
        /// Index into the array.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        public void SetElementAt(int index, object value)
        {
            if (!(value is T))
            {
                throw new ArgumentException(string.Format("{0} should be of type {1}", value, typeof(T)));
            }

            this[index] = (T)value;
        }

        /// <summary>
        /// Sets the LORVIVIO.Editor.UndoEngine this class has.
        /// </summary>
        /// <param name="undoProvider">
        /// The new undo provider this class should use.
        /// </param>
        public void SetUndoEngineProvider(IUndoEngineProvider undoProvider)
        {
            // Only the inner list is updated; items are not reattached here, unlike in Clone.
            this._internalList.SetUndoEngineProvider(undoProvider);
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
        protected virtual void OnItemAdded(object item, int index)
        {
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
        protected virtual void OnItemReplaced(object newItem, object oldItem, int index)
        {
        }

        /// <summary>
        /// Raises the <see cref="INotifyPropertyChanged.PropertyChanged"/> event for the count and the
        /// indexer to reflect changes to the collection.
        /// </summary>
        private void OnPropertyChange()
        {
            // We have to notify both these values otherwise other things wont get refreshed properly.
            this.NotifyPropertyChanged(new string[] { "Count", "Item[]" });
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// Event arguments for the NotifyCollectionChangedEvent that is emitted.
        /// </param>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-raised with this array as sender, so listeners never see the inner list.
            this.CollectionChanged?.Invoke(this, e);
        }
    }
} // LORVIVIO.Editor.Model namespace
