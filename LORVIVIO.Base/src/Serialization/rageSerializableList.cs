using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using XmlSerializationAttributes = System.Xml.Serialization;

namespace LORVIVIO.Base.Serialization
{
    #region rageSerializableList
    /// <summary>
    /// Represents a serializable, collection of objects that can be individually accessed by index. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class rageSerializableList<T> : IRageClonableObject, IList<T>
    {
        private bool m_isReadOnly = false;
        private List<T> m_collection = new List<T>();

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the rageSerializableList class that is empty and has the default initial capacity.
        /// </summary>
        public rageSerializableList()
        {
            // Reset is virtual, so an override in a derived class runs here before that class's
            // constructor body.
            Reset();
        }

        /// <summary>
        /// Initializes a new instance of the rageSerializableList class that contains elements copied from the specified collection.
        /// </summary>
        /// <param name="collection"></param>
        public rageSerializableList(IEnumerable<T> collection)
        {
            // A null collection throws ArgumentNullException from AddRange. Unlike the
            // parameterless constructor, Reset is not called, so a derived Reset override does not
            // run.
            AddRange(collection);
        }

        /// <summary>
        /// Initializes a new instance of the rageSerializableList class that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity"></param>
        public rageSerializableList(int capacity)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException("The capacity is less than zero.");
            }

            // Only presizes storage; Count stays 0.
            m_collection.Capacity = capacity;
        }
        #endregion

        #region IList<T> Interface
        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [XmlIgnore]
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= m_collection.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                return m_collection[index];
            }
            set
            {
                // Reads stay allowed on a read-only list; only writes are refused.
                if (this.IsReadOnly)
                {
                    throw new NotSupportedException("The list is read-only.");
                }

                if (index < 0 || index >= m_collection.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                m_collection[index] = value;
            }
        }

        /// <summary>
        /// Searches for the specified item and returns its index.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>zero-based index of the first occurrence if the item is found in the list else -1</returns>
        public int IndexOf(T item)
        {
            return m_collection.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, T item)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("List is read-only.");
            }

            // index may equal Count, which appends at the end.
            if (index < 0 || index > m_collection.Count)
            {
                throw new ArgumentOutOfRangeException("Index is out of range.");
            }

            m_collection.Insert(index, item);
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("List is read-only.");
            }

            if (index < 0 || index >= m_collection.Count)
            {
                throw new ArgumentOutOfRangeException("Index is out of range.");
            }

            m_collection.RemoveAt(index);
        }

        /// <summary>
        /// Gets the number of items contained by the collection.
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            get { return m_collection.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.  If true
        /// collection does not allow the addition, removal or changing of items within it.
        /// </summary>
        [XmlIgnore]
        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("List is read-only.");
            }

            m_collection.Add(item);
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("List is read-only.");
            }

            m_collection.Clear();
        }

        /// <summary>
        /// Determines whether the list contains the specified item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(T item)
        {
            return m_collection.Contains(item);
        }
        
        /// <summary>
        /// Copies the elements of the list into an array, starting
        /// at a particular array index.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException("The array is null.");
            }

            // arrayIndex is checked against the array length; an index equal to the length is
            // allowed, so an empty list can be copied there.
            if (arrayIndex < 0 || arrayIndex > array.Length)
            {
                throw new ArgumentOutOfRangeException("The index is out of range.");
            }

            // The room left in the array must hold every item: length 5 from index 2 leaves 3
            // slots, too few for 4 items.
            if (array.Length - arrayIndex < m_collection.Count)
            {
                throw new ArgumentException("Array cannot hold all values.");
            }

            m_collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of the item from the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true if the item is successfully removed else false (also returns false if the item is not found in the collection)</returns>
        public bool Remove(T item)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("The list is read-only.");
            }

            return m_collection.Remove(item);
        }

        /// <summary>
        /// Returns a typed enumerator for the collection.
        /// </summary>
        /// <returns></returns>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new rageSerializableListEnumerator<T>(this);
        }

        /// <summary>
        /// Returns an enumerator for the collection.
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new rageSerializableListEnumerator<T>(this);
        }
        #endregion

        #region Object Overrides
        public override bool Equals(object obj)
        {
            if (obj == null)
                return (false);
            if (base.Equals(obj))
                return (true);
            // Past the reference check, distinct lists compare equal when they hold equal items in
            // the same order.
            if (obj is rageSerializableList<T>)
                return Equals(obj as rageSerializableList<T>);
            return (false);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                foreach (T item in m_collection)
                {
                    hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
                }
                return hash;
            }
        }
        #endregion // Object Overrides

        #region IRageClonableObject Interface
        public virtual Object Clone()
        {
            // Always builds a plain rageSerializableList<T>, so a derived type gets this base type
            // back unless it overrides Clone. AddRange copies item values, so reference-type items
            // are shared by both lists rather than cloned.
            rageSerializableList<T> other = new rageSerializableList<T>();
            other.CopyFrom(this);
            return (other);
        }

        public virtual void CopyFrom(IRageClonableObject other)
        {
            if (other == null)
                return;

            // Same self-copy guard as the typed overload; object.Equals here compares references.
            if (base.Equals(other))
                return;

            if (other is rageSerializableList<T>)
                CopyFrom(other as rageSerializableList<T>);
        }

        public virtual void Reset()
        {
            // Throws NotSupportedException when IsReadOnly is true, since Clear refuses to change
            // a read-only list.
            this.Clear();
        }
        #endregion // IRageClonableObject Interface

        #region Class Specific Methods
        public void CopyFrom(rageSerializableList<T> other)
        {
            if (other == null)
                return;

            // Without this check Clear() would empty the list before AddRange read from it, so
            // copying a list onto itself would leave it empty.
            if (base.Equals(other))
                return;

            // On a read-only list Clear throws before anything is copied, leaving the contents
            // unchanged.
            Clear();
            AddRange(other);
        }

        public bool Equals(rageSerializableList<T> other)
        {
            if (other == null)
                return (false);

            // Simple check the two instances are identical.
            if (base.Equals((object)other as rageSerializableObject))
                return (true);

            // Check to see if their collection items are identical.
            if (this.Count != other.Count)
                return (false);
            for (int n = 0; n < this.Count; ++n)
            {
                // A null item matches only another null; non-null items are compared with their
                // own Equals. E.g. (null, "a") equals (null, "a") but not ("a", "a").
                if ((this[n] == null && other[n] != null) || (this[n] != null && other[n] == null))
                    return (false);

                if (this[n] == null)
                    continue;

                if (!this[n].Equals(other[n]))
                    return (false);
            }

            return (true);
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the list.
        /// </summary>
        /// <param name="collection"></param>
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("The collection is null.");
            }

            // Items go through Add one at a time, so the read-only check applies to each.
            foreach (T value in collection)
            {
                Add(value);
            }
        }
        #endregion // Class Specific Methods
    } // rageSerializableList
    #endregion // rageSerializableList
}
