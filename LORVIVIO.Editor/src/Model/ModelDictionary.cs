/*
 * Wraps a Dictionary so that each add, replace, remove and clear made through its public members
 * raises PropertyChanged and CollectionChanged, then hands a matching change object to the undo
 * engine of the current provider. When index tracking is on, a parallel list of keys in insertion
 * order supplies the positions in the events and the order of the generic enumerator. When
 * tracking is off, that list is null and positions are -1. Every mutation funnels into OnChanged,
 * which raises the events first and records the change last. Entries copied in by a constructor
 * raise nothing and record nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// A dictionary inside a model. It raises collection and property change events, and every
    /// change made while its provider has an undo engine is recorded there. When it tracks item
    /// indices, the events carry the position of each entry in insertion order.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class ModelDictionary<TKey, TValue> :
        IModelDictionary<TKey, TValue>,
        IDictionary,
        INotifyCollectionChanged,
        INotifyPropertyChanged,
        IUndoEngineContainerProvider
    {
        #region Fields
        /// <summary>
        /// Holds the entries; lookups and Count read from it.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _dictionary;
        /// <summary>
        /// Keys in insertion order, kept in step with _dictionary on every add and remove; null
        /// when index tracking is off. Replacing a value leaves its key where it is.
        /// </summary>
        private readonly List<TKey> _keyOrder;
        /// <summary>
        /// Not readonly because SetUndoEngineProvider can swap it after construction; each change
        /// reads the engine through it at the moment the change happens.
        /// </summary>
        private IUndoEngineProvider _undoProvider;
        #endregion

        #region Constructors
        public ModelDictionary()
            : this(0, null, null, true)
        {
        }

        public ModelDictionary(bool trackItemIndex)
            : this(0, null, null, trackItemIndex)
        {
        }

        public ModelDictionary(IUndoEngineProvider undoProvider, bool trackItemIndex = true)
            : this(0, null, undoProvider, trackItemIndex)
        {
        }

        public ModelDictionary(int capacity, bool trackItemIndex = true)
            : this(capacity, null, null, trackItemIndex)
        {
        }

        public ModelDictionary(int capacity, IUndoEngineProvider undoProvider, bool trackItemIndex = true)
            : this(capacity, null, undoProvider, trackItemIndex)
        {
        }

        public ModelDictionary(IEqualityComparer<TKey> comparer)
            : this(0, comparer, null, true)
        {
        }

        public ModelDictionary(IEqualityComparer<TKey> comparer, bool trackItemIndex)
            : this(0, comparer, null, trackItemIndex)
        {
        }

        public ModelDictionary(IEqualityComparer<TKey> comparer, IUndoEngineProvider undoProvider, bool trackItemIndex = true)
            : this(0, comparer, undoProvider, trackItemIndex)
        {
        }

        public ModelDictionary(int capacity, IEqualityComparer<TKey> comparer, bool trackItemIndex = true)
            : this(capacity, comparer, null, trackItemIndex)
        {
        }

        /// <summary>
        /// Initialises a new empty instance.
        /// </summary>
        /// <param name="capacity">The initial capacity.</param>
        /// <param name="comparer">The key comparer, or null for the default one.</param>
        /// <param name="undoProvider">The provider of the undo engine, or null.</param>
        /// <param name="trackItemIndex">Whether change events carry the entries' positions.</param>
        public ModelDictionary(int capacity, IEqualityComparer<TKey> comparer, IUndoEngineProvider undoProvider, bool trackItemIndex = true)
        {
            // A null comparer makes the Dictionary use the default one for TKey.
            _dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
            // The list gets the same starting capacity, so filling it up to that size needs no
            // regrowth.
            _keyOrder = trackItemIndex ? new List<TKey>(capacity) : null;
            _undoProvider = undoProvider;
        }

        public ModelDictionary(IDictionary<TKey, TValue> dictionary, bool trackItemIndex = true)
            : this(dictionary, null, null, trackItemIndex)
        {
        }

        public ModelDictionary(IDictionary<TKey, TValue> dictionary, IUndoEngineProvider undoProvider, bool trackItemIndex = true)
            : this(dictionary, null, undoProvider, trackItemIndex)
        {
        }

        public ModelDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer, bool trackItemIndex = true)
            : this(dictionary, comparer, null, trackItemIndex)
        {
        }

        /// <summary>
        /// Initialises a new instance holding the entries of the specified dictionary.
        /// </summary>
        public ModelDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer, IUndoEngineProvider undoProvider, bool trackItemIndex = true)
            : this(dictionary?.Count ?? 0, comparer, undoProvider, trackItemIndex)
        {
            // The chained constructor runs first, so it reads the count with ?. to let a null
            // argument reach this check instead of failing earlier.
            if (dictionary == null)
            {
                throw new SmartArgumentNullException(() => dictionary);
            }

            // Entries go straight into the stores, so no events are raised and no undo step is
            // recorded for them; a key that repeats under the chosen comparer makes Dictionary.Add
            // throw.
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                _dictionary.Add(pair.Key, pair.Value);
                _keyOrder?.Add(pair.Key);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when entries are added, removed or replaced.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Occurs when the count or the entries change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Keys and Values come from the inner dictionary, so their order need not match the
        /// insertion order the generic enumerator uses when tracking is on.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return _dictionary.Keys; }
        }

        /// <summary>
        /// Gets the provider of the undo engine that records changes to this dictionary.
        /// </summary>
        public IUndoEngineProvider UndoEngineProvider
        {
            get { return _undoProvider; }
        }

        public ICollection<TValue> Values
        {
            get { return _dictionary.Values; }
        }

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                TValue oldValue;
                // A missing key is treated as an add, so the event is an Add at the last position
                // and the undo record is an add rather than a replace.
                if (!_dictionary.TryGetValue(key, out oldValue))
                {
                    this.Add(key, value);
                    return;
                }

                // The key keeps its place in _keyOrder, so the Replace event reports the same
                // index the entry had before.
                _dictionary[key] = value;
                this.OnItemReplaced(key, oldValue);
            }
        }
        #endregion

        #region Methods
        public void Add(TKey key, TValue value)
        {
            this.Add(key, value, false);
        }

        /// <summary>
        /// Adds an entry; when <paramref name="searchIndex"/> is true its position is looked up
        /// rather than taken to be the last one.
        /// </summary>
        public void Add(TKey key, TValue value, bool searchIndex)
        {
            // Dictionary.Add throws on a duplicate key before the key list is touched, so the two
            // stores stay in step.
            _dictionary.Add(key, value);
            _keyOrder?.Add(key);
            // With searchIndex false, the index is taken as the list's last slot without a scan;
            // true makes OnItemAdded search the list with IndexOf.
            this.OnItemAdded(new KeyValuePair<TKey, TValue>(key, value), searchIndex);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            // An empty dictionary returns at once, so no events fire and no empty undo step is
            // recorded.
            if (_dictionary.Count == 0)
            {
                return;
            }

            // The entries are copied out before clearing, in the enumerator's order, so the remove
            // change still holds them after the stores are emptied.
            List<KeyValuePair<TKey, TValue>> removed = this.ToList();
            _dictionary.Clear();
            _keyOrder?.Clear();
            // Reset carries no items, so listeners must reread the whole dictionary.
            this.OnChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset),
                new DictionaryRemoveChange<TKey, TValue>(this, removed));
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches on both key and value, so a pair with the right key but another value is not
            // contained.
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Without tracking, entries come in the inner dictionary's own order.
            if (_keyOrder == null)
            {
                return _dictionary.GetEnumerator();
            }

            // Each value is looked up as the list is walked, so the pairs show the values at that
            // moment; adding or removing a key mid-walk makes the list's enumerator throw.
            return _keyOrder.Select(key => new KeyValuePair<TKey, TValue>(key, _dictionary[key])).GetEnumerator();
        }

        public bool Remove(TKey key)
        {
            TValue value;
            // A missing key returns false with no event and no undo record.
            if (!_dictionary.TryGetValue(key, out value))
            {
                return false;
            }

            // The position must be found before removal, because afterwards the key is no longer
            // in the list. When tracking is off it is -1, and RemoveAt is skipped by the null
            // check.
            int index = this.IndexOfKey(key);
            _dictionary.Remove(key);
            _keyOrder?.RemoveAt(index);
            KeyValuePair<TKey, TValue> item = new KeyValuePair<TKey, TValue>(key, value);
            this.OnChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index),
                new DictionaryRemoveChange<TKey, TValue>(this, item));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when the value matches too; with {a: 1}, Remove((a, 2)) returns false
            // and leaves the entry.
            return this.Contains(item) && this.Remove(item.Key);
        }

        /// <summary>
        /// Sets the provider of the undo engine used by this dictionary.
        /// </summary>
        public void SetUndoEngineProvider(IUndoEngineProvider undoProvider)
        {
            // Changes made from now on are recorded by the new provider's engine; records already
            // made are not moved.
            _undoProvider = undoProvider;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Called after an entry has been added: raises the change events and records the change.
        /// </summary>
        /// <param name="item">The entry added.</param>
        /// <param name="searchForIndex">
        /// Whether the entry's position is looked up rather than taken to be the last one.
        /// </param>
        protected virtual void OnItemAdded(KeyValuePair<TKey, TValue> item, bool searchForIndex)
        {
            // -1 tells listeners the position is unknown; it is kept when tracking is off.
            int index = -1;
            if (_keyOrder != null)
            {
                // The new key was just appended, so its position is Count - 1; with three entries
                // the index is 2.
                index = searchForIndex ? _keyOrder.IndexOf(item.Key) : _keyOrder.Count - 1;
            }

            this.OnChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index),
                new DictionaryAddChange<TKey, TValue>(this, item));
        }

        /// <summary>
        /// Called after the value under a key has been replaced: raises the change events and
        /// records the change.
        /// </summary>
        /// <param name="key">The key whose value was replaced.</param>
        /// <param name="oldValue">The value it held before.</param>
        protected virtual void OnItemReplaced(TKey key, TValue oldValue)
        {
            // The new value is read back from the dictionary, so callers must store it before
            // calling this.
            TValue newValue = _dictionary[key];
            this.OnChanged(
                new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Replace,
                    new KeyValuePair<TKey, TValue>(key, newValue),
                    new KeyValuePair<TKey, TValue>(key, oldValue),
                    this.IndexOfKey(key)),
                new DictionaryReplaceChange<TKey, TValue>(this, key, oldValue, newValue));
        }

        private int IndexOfKey(TKey key)
        {
            return _keyOrder != null ? _keyOrder.IndexOf(key) : -1;
        }

        /// <summary>
        /// Order: property notifications, then the collection event, then the undo record.
        /// </summary>
        private void OnChanged(NotifyCollectionChangedEventArgs args, IChange change)
        {
            PropertyChangedEventHandler propertyHandler = this.PropertyChanged;
            if (propertyHandler != null)
            {
                // A replace leaves Count unchanged, so only the "Item[]" notification is raised
                // for it.
                if (args.Action != NotifyCollectionChangedAction.Replace)
                {
                    propertyHandler(this, new PropertyChangedEventArgs("Count"));
                }

                // "Item[]" is the property name that tells binding listeners the indexer's values
                // changed.
                propertyHandler(this, new PropertyChangedEventArgs("Item[]"));
            }

            this.CollectionChanged?.Invoke(this, args);

            UndoEngine engine = _undoProvider?.UndoEngine;
            // While the engine is undoing or redoing, the changes it applies come through here
            // too; skipping them keeps that step from being recorded a second time.
            if (engine != null && !engine.PerformingEvent)
            {
                engine.CreateUndoEvent(change);
            }
        }
        #endregion

        #region IDictionary Interface
        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        ICollection IDictionary.Keys
        {
            get { return _dictionary.Keys; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)_dictionary).SyncRoot; }
        }

        ICollection IDictionary.Values
        {
            get { return _dictionary.Values; }
        }

        object IDictionary.this[object key]
        {
            // A key or value of the wrong type throws InvalidCastException on these casts, whereas
            // Contains and Remove below check the type first.
            get { return _dictionary[(TKey)key]; }
            // Goes through the typed indexer, so it adds or replaces with events and undo
            // recording.
            set { this[(TKey)key] = (TValue)value; }
        }

        void IDictionary.Add(object key, object value)
        {
            this.Add((TKey)key, (TValue)value);
        }

        bool IDictionary.Contains(object key)
        {
            // A key of another type, or null, returns false instead of throwing.
            return key is TKey && _dictionary.ContainsKey((TKey)key);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_dictionary).CopyTo(array, index);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // Enumerates the inner dictionary in its own order, not the insertion order of the
            // generic enumerator.
            return ((IDictionary)_dictionary).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Routes to the generic enumerator, so an untyped foreach sees insertion order when
            // tracking is on.
            return this.GetEnumerator();
        }

        void IDictionary.Remove(object key)
        {
            // A key of another type is ignored, with no event and no undo record.
            if (key is TKey)
            {
                this.Remove((TKey)key);
            }
        }
        #endregion
    } // LORVIVIO.Editor.Model.ModelDictionary{TKey, TValue} {Class}
} // LORVIVIO.Editor.Model {Namespace}
