using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented, represents a dictionary that throws exceptions if null is trying to be used.
    /// </summary>
    /// <typeparam name="TKey">
    /// The type of the keys in the dictionary.
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The type of the values in the dictionary.
    /// </typeparam>
    [DebuggerDisplay("Count = {Count}")]
    public class NonNullModelDictionary<TKey, TValue> : ModelDictionary<TKey, TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class.
        /// </summary>
        public NonNullModelDictionary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(bool trackItemIndex)
            : base(trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(IUndoEngineProvider undoProvider, bool trackItemIndex = true)
            : base(undoProvider, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that is empty, has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">
        /// The initial number of elements that the <see cref="NonNullModelDictionary{TKey, TValue}"/> class can
        /// contain.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(int capacity, bool trackItemIndex = true)
            : base(capacity, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that is empty, has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">
        /// The initial number of elements that the <see cref="NonNullModelDictionary{TKey, TValue}"/> class can
        /// contain.
        /// </param>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(int capacity, IUndoEngineProvider undoProvider, bool trackItemIndex = true)
            : base(capacity, undoProvider, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that is empty, has the default initial capacity and uses the specified System.Collections.
        /// Generic.IEqualityComparer&lt;TKey&gt; object.
        /// </summary>
        /// <param name="comparer">
        /// The equality comparer to use when comparing keys, or null to use the default
        /// System.Collections.Generic.EqualityComparer&lt;TKey&gt; for the type of the key.
        /// </param>
        public NonNullModelDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that is empty, has the default initial capacity and uses the specified System.Collections.
        /// Generic.IEqualityComparer&lt;TKey&gt; object.
        /// </summary>
        /// <param name="comparer">
        /// The equality comparer to use when comparing keys, or null to use the default
        /// System.Collections.Generic.EqualityComparer&lt;TKey&gt; for the type of the key.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(IEqualityComparer<TKey> comparer, bool trackItemIndex = true)
            : base(comparer, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that is empty, has the default initial capacity and uses the specified System.Collections.
        /// Generic.IEqualityComparer&lt;TKey&gt; object.
        /// </summary>
        /// <param name="comparer">
        /// The equality comparer to use when comparing keys, or null to use the default
        /// System.Collections.Generic.EqualityComparer&lt;TKey&gt; for the type of the key.
        /// </param>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(
            IEqualityComparer<TKey> comparer,
            IUndoEngineProvider undoProvider,
            bool trackItemIndex = true)
            : base(comparer, undoProvider, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that is empty, has the specified initial capacity and uses the specified System.Collections.
        /// Generic.IEqualityComparer&lt;TKey&gt; object.
        /// </summary>
        /// <param name="capacity">
        /// The initial number of elements that the <see cref="NonNullModelDictionary{TKey, TValue}"/> class can contain.
        /// </param>
        /// <param name="comparer">
        /// The equality comparer to use when comparing keys, or null to use the default
        /// System.Collections.Generic.EqualityComparer&lt;TKey&gt; for the type of the key.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(
            int capacity, IEqualityComparer<TKey> comparer, bool trackItemIndex = true)
            : base(capacity, comparer, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that is empty, has the specified initial capacity and uses the specified System.Collections.
        /// Generic.IEqualityComparer&lt;TKey&gt; object.
        /// </summary>
        /// <param name="capacity">
        /// The initial number of elements that the <see cref="NonNullModelDictionary{TKey, TValue}"/>
        /// class can be support containing.
        /// </param>
        /// <param name="comparer">
        /// The equality comparer to use when comparing keys, or null to use the default
        /// System.Collections.Generic.EqualityComparer&lt;TKey&gt; for the type of the key.
        /// </param>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(
            int capacity,
            IEqualityComparer<TKey> comparer,
            IUndoEngineProvider undoProvider,
            bool trackItemIndex = true)
            : base(capacity, comparer, undoProvider, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonNullModelDictionary{TKey, TValue}"/> class
        /// that contains elements copied from the specified
        /// System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; and uses the default equality
        /// comparer for the key type.
        /// </summary>
        /// <param name="dictionary">
        /// The System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; whose elements are copied
        /// to the new LORVIVIO.Editor.Model.NonNullModelDictionary&lt;TKey, TValue&gt;.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(
            IDictionary<TKey, TValue> dictionary, bool trackItemIndex = true)
            : base(dictionary, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LORVIVIO.Editor.Model.NonNullModelDictionary&lt;TKey, TValue&gt;
        /// class that contains elements copied from the specified
        /// System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; and uses the default equality
        /// comparer for the key type.
        /// </summary>
        /// <param name="dictionary">
        /// The System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; whose elements are copied
        /// to the new LORVIVIO.Editor.Model.NonNullModelDictionary&lt;TKey, TValue&gt;.
        /// </param>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(
            IDictionary<TKey, TValue> dictionary,
            IUndoEngineProvider undoProvider,
            bool trackItemIndex = true)
            : base(dictionary, undoProvider, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LORVIVIO.Editor.Model.NonNullModelDictionary&lt;TKey, TValue&gt;
        /// class that contains elements copied from the specified
        /// System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; and uses the specified
        /// System.Collections.Generic.IEqualityComparer&lt;T&gt;.
        /// </summary>
        /// <param name="dictionary">
        /// The System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; whose elements are copied
        /// to the new LORVIVIO.Editor.Model.NonNullModelDictionary&lt;TKey, TValue&gt;.
        /// </param>
        /// <param name="comparer">
        /// The equality comparer to use when comparing keys, or null to use the default
        /// System.Collections.Generic.EqualityComparer&lt;TKey&gt; for the type of the key.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(
            IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer, bool trackItemIndex = true)
            : base(dictionary, comparer, trackItemIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LORVIVIO.Editor.Model.NonNullModelDictionary&lt;TKey, TValue&gt;
        /// class that contains elements copied from the specified
        /// System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; and uses the specified
        /// System.Collections.Generic.IEqualityComparer&lt;T&gt;.
        /// </summary>
        /// <param name="dictionary">
        /// The System.Collections.Generic.IDictionary&lt;TKey, TValue&gt; whose elements are copied
        /// to the new LORVIVIO.Editor.Model.NonNullModelDictionary&lt;TKey, TValue&gt;.
        /// </param>
        /// <param name="comparer">
        /// The equality comparer to use when comparing keys, or null to use the default
        /// System.Collections.Generic.EqualityComparer&lt;TKey&gt; for the type of the key.
        /// </param>
        /// <param name="undoProvider">
        /// An object implementing the <see cref="IUndoEngineProvider"/> interface that provides a
        /// LORVIVIO.Editor.UndoEngine to use for this collection.
        /// </param>
        /// <param name="trackItemIndex">
        /// A value indicating whether objects added to the dictionary should track there indexes in
        /// the dictionary.
        /// </param>
        public NonNullModelDictionary(
            IDictionary<TKey, TValue> dictionary,
            IEqualityComparer<TKey> comparer,
            IUndoEngineProvider undoProvider,
            bool trackItemIndex = true)
            : base(dictionary, comparer, undoProvider, trackItemIndex)
        {
        }

        /// <summary>
        /// When implemented allows derived classes to do something in response to data being added to
        /// the collection.
        /// </summary>
        /// <param name="item">
        /// The item that has been added to the collection.
        /// </param>
        /// <param name="searchForIndex">
        /// A value indicating whether the index should be searched for in the internal collection
        /// instead of passed in.
        /// </param>
        protected override void OnItemAdded(KeyValuePair<TKey, TValue> item, bool searchForIndex)
        {
            // Only the value is checked here; null keys are left to the base dictionary.
            if (item.Value == null)
            {
                // Throwing after the item has been added reports the null but this override does
                // not remove the entry.
                throw new ArgumentNullException();
            }

            base.OnItemAdded(item, searchForIndex);
        }

        /// <summary>
        /// When implemented allows derived classes to know that an item has been replaced in the
        /// collection.
        /// </summary>
        /// <param name="key">
        /// The key of the item that has been replaced in the collection.
        /// </param>
        /// <param name="oldValue">
        /// The item that has been replaced in the collection.
        /// </param>
        protected override void OnItemReplaced(TKey key, TValue oldValue)
        {
            // The new value is read back from the dictionary because only the key and the old
            // value are passed in.
            if (this[key] == null)
            {
                throw new ArgumentNullException();
            }

            // The base notification runs only once the replacement value is known to be non-null.
            base.OnItemReplaced(key, oldValue);
        }
    }
}
