/*
 * Wraps a private Dictionary and passes every read straight through to it, while each change
 * (indexer set, both Add forms, both Remove forms and Clear) first calls ThrowIfLocked and so
 * fails with ObjectLockedException once Lock has run. The lock is one-way: IsLocked has a private
 * setter and nothing sets it back to false, so a locked instance stays read-only for the rest of
 * its life. The explicit ICollection<KeyValuePair> members cast the inner dictionary to reach its
 * pair-based versions. The pair Add goes through the public Add, so it meets the same guard.
 */
using System.Collections;
using System.Collections.Generic;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Collections
{
    /// <summary>
    /// A dictionary that can be locked: once <see cref="Lock"/> has been called every change throws
    /// <see cref="ObjectLockedException"/>, while reading goes on as before.
    /// </summary>
    public class LockableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, ILockable
    {
        #region Fields
        /// <summary>
        /// Owned by this instance alone: the copying constructor copies the entries, so later
        /// changes to the source dictionary don't show here.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _items;
        #endregion // Fields

        #region Constructor(s)
        public LockableDictionary()
        {
            _items = new Dictionary<TKey, TValue>();
        }

        public LockableDictionary(IDictionary<TKey, TValue> dictionary)
        {
            // The new instance starts unlocked even when the source is a locked
            // LockableDictionary, since only the entries are copied. It also uses the default key
            // comparer, not any comparer the source had.
            _items = new Dictionary<TKey, TValue>(dictionary);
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

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            // Reports true after Lock, so generic code that checks IsReadOnly before changing the
            // collection learns of the lock without having to catch ObjectLockedException.
            get { return IsLocked; }
        }

        public ICollection<TKey> Keys
        {
            // Hands out the inner key collection itself, so it reflects later changes. As an
            // ICollection it refuses Add and Remove on its own, so it can't be used to get round
            // the lock.
            get { return _items.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _items.Values; }
        }

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys
        {
            get { return _items.Keys; }
        }

        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values
        {
            get { return _items.Values; }
        }

        public TValue this[TKey key]
        {
            // Throws KeyNotFoundException for a missing key; TryGetValue tests for a key without
            // an exception.
            get { return _items[key]; }
            set
            {
                ThrowIfLocked();
                // Adds the key or replaces its value, whereas Add throws on a key that is already
                // present.
                _items[key] = value;
            }
        }
        #endregion // Properties

        #region Reading
        public bool ContainsKey(TKey key)
        {
            return _items.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _items.TryGetValue(key, out value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion // Reading

        #region Changing
        public void Add(TKey key, TValue value)
        {
            ThrowIfLocked();
            _items.Add(key, value);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            ThrowIfLocked();
            return _items.Remove(key);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            ThrowIfLocked();
            // Removes the entry only when both the key and the value match the stored pair.
            return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Remove(item);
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
