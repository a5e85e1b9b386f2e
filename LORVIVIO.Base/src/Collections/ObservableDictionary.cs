namespace LORVIVIO.Base.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// Dictionary that notifies of its changes. A dictionary has no stable item order, so every
    /// change is notified as a reset.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> :
        IDictionary<TKey, TValue>,
        INotifyCollectionChanged,
        INotifyPropertyChanged
    {
        #region Member Data
        /// <summary>
        /// The entries.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _dictionary;
        #endregion // Member Data

        #region Events
        /// <summary>
        /// Raised after the entries change.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised after Count, Keys, Values or the indexer change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Value of a key; setting adds or replaces the entry.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return (this._dictionary[key]); }
            set
            {
                this._dictionary[key] = value;
                this.OnChanged();
            }
        }

        /// <summary>
        /// The keys.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return (this._dictionary.Keys); }
        }

        /// <summary>
        /// The values.
        /// </summary>
        public ICollection<TValue> Values
        {
            get { return (this._dictionary.Values); }
        }

        /// <summary>
        /// Number of entries.
        /// </summary>
        public int Count
        {
            get { return (this._dictionary.Count); }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (false); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// An empty dictionary.
        /// </summary>
        public ObservableDictionary()
        {
            this._dictionary = new Dictionary<TKey, TValue>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Adds an entry; throws if the key is present.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            this._dictionary.Add(key, value);
            this.OnChanged();
        }

        /// <summary>
        /// Adds an entry; throws if the key is present.
        /// </summary>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all entries.
        /// </summary>
        public void Clear()
        {
            if (0 == this._dictionary.Count)
                return;
            this._dictionary.Clear();
            this.OnChanged();
        }

        /// <summary>
        /// Whether the entry is present.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return (((ICollection<KeyValuePair<TKey, TValue>>)this._dictionary).Contains(item));
        }

        /// <summary>
        /// Whether the key is present.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            return (this._dictionary.ContainsKey(key));
        }

        /// <summary>
        /// Copies the entries to the array.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)this._dictionary).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the entry of the key; false if it was not present.
        /// </summary>
        public bool Remove(TKey key)
        {
            if (!this._dictionary.Remove(key))
                return (false);
            this.OnChanged();
            return (true);
        }

        /// <summary>
        /// Removes the entry; false if it was not present.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (!((ICollection<KeyValuePair<TKey, TValue>>)this._dictionary).Remove(item))
                return (false);
            this.OnChanged();
            return (true);
        }

        /// <summary>
        /// Gets the value of the key; false if it is not present.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return (this._dictionary.TryGetValue(key, out value));
        }

        /// <summary>
        /// Enumerates the entries.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return (this._dictionary.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Notifies a change of the entries.
        /// </summary>
        private void OnChanged()
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (null != propertyChanged)
            {
                propertyChanged(this, new PropertyChangedEventArgs("Count"));
                propertyChanged(this, new PropertyChangedEventArgs("Keys"));
                propertyChanged(this, new PropertyChangedEventArgs("Values"));
                propertyChanged(this, new PropertyChangedEventArgs("Item[]"));
            }

            NotifyCollectionChangedEventHandler collectionChanged = this.CollectionChanged;
            if (null != collectionChanged)
                collectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        #endregion // Private Methods
    }
}
