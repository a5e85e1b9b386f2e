/*
 * Wraps a private List<T> with the same lock rule as LockableDictionary. Reads go straight to the
 * list, and every change (indexer set, Add, AddRange, Insert, Remove, RemoveAt and Clear) calls
 * ThrowIfLocked first, so after Lock each of them throws ObjectLockedException before touching the
 * list. Lock can't be undone, and the explicit IsReadOnly reports the lock to code that sees only
 * ICollection<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Collections
{
    /// <summary>
    /// A list that can be locked: once <see cref="Lock"/> has been called every change throws
    /// <see cref="ObjectLockedException"/>, while reading goes on as before.
    /// </summary>
    public class LockableList<T> : IList<T>, IReadOnlyList<T>, ILockable
    {
        #region Fields
        private readonly List<T> _items;
        #endregion // Fields

        #region Constructor(s)
        public LockableList()
        {
            _items = new List<T>();
        }

        public LockableList(IEnumerable<T> collection)
        {
            // Copies the source into a new list, so the result starts unlocked and doesn't follow
            // later changes to the source.
            _items = new List<T>(collection);
        }
        #endregion // Constructor(s)

        #region ILockable
        public bool IsLocked { get; private set; }

        public void Lock()
        {
            IsLocked = true;
        }
        #endregion // ILockable

        #region Properties
        public int Count
        {
            get { return _items.Count; }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return IsLocked; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                ThrowIfLocked();
                _items[index] = value;
            }
        }
        #endregion // Properties

        #region Reading
        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies the items out into the caller's array, so later changes to that array don't
            // touch this list.
            _items.CopyTo(array, arrayIndex);
        }

        public void ForEach(Action<T> action)
        {
            // The action receives each item from the inner list; any change it makes through this
            // wrapper still meets the lock check.
            _items.ForEach(action);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Returns the inner list's enumerator, so changing the list during enumeration makes
            // the next MoveNext throw, as it does for List<T>.
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion // Reading

        #region Changing
        public void Add(T item)
        {
            ThrowIfLocked();
            _items.Add(item);
        }

        public void AddRange(IEnumerable<T> collection)
        {
            ThrowIfLocked();
            // The lock is checked once before anything is added, so a locked list gets none of the
            // range.
            _items.AddRange(collection);
        }

        public void Insert(int index, T item)
        {
            ThrowIfLocked();
            // Valid indexes run from 0 to Count inclusive; an index equal to Count appends at the
            // end.
            _items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            ThrowIfLocked();
            // Removes only the first item equal to the argument and returns false when there is
            // none.
            return _items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            ThrowIfLocked();
            _items.RemoveAt(index);
        }

        public void Clear()
        {
            ThrowIfLocked();
            _items.Clear();
        }

        private void ThrowIfLocked()
        {
            if (IsLocked)
            {
                throw new ObjectLockedException();
            }
        }
        #endregion // Changing
    }
}
