using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Records one dictionary entry being added so it can be replayed with Redo or reverted with
    /// Undo.
    /// </summary>
    internal class DictionaryAddChange<TKey, TValue> : ChangeBase
    {
        private readonly IUndoEngineProvider _undoEngine;
        private IDictionary<TKey, TValue> _dictionary;
        private KeyValuePair<TKey, TValue> _newItem;

        /// <summary>
        /// The dictionary must also implement IDictionary; otherwise the cast throws
        /// InvalidCastException before the null check runs.
        /// </summary>
        public DictionaryAddChange(IModelDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> item)
            : this(dictionary.UndoEngineProvider, (IDictionary<TKey, TValue>)dictionary, item)
        {
        }

        public DictionaryAddChange(IUndoEngineProvider undoEngine, IDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> item)
        {
            if (dictionary == null)
            {
                throw new SmartArgumentNullException(() => dictionary);
            }

            _undoEngine = undoEngine;
            _dictionary = dictionary;
            _newItem = item;
        }

        /// <summary>
        /// Creates an instance of the change event args that are to be fired when this
        /// change is being replayed.
        /// </summary>
        /// <returns>
        /// A new instance of a class that implements the <see cref="IChangeEventArgs"/>
        /// interface that desribes this change via the undo engine.
        /// </returns>
        public override IChangeEventArgs CreateChangeArguments()
        {
            // Determine which object the change event will be raised on
            object source = null;
            // The event source is the undo engine provider, not the dictionary; this check only
            // leaves it null when there is no dictionary.
            if (_dictionary != null)
            {
                source = _undoEngine;
            }

            List<object> addedItems = new List<object>();
            // The whole key/value pair is reported as the added item, not just the value.
            addedItems.Add(_newItem);

            return new UndoEngineDictionaryChangedEventArgs(
                source,
                _dictionary,
                NotifyCollectionChangedAction.Add,
                _newItem.Key,
                addedItems);
        }

        public override void Redo()
        {
            // Throws if the key is already present, so Redo must follow an Undo or run against a
            // dictionary without that key.
            _dictionary.Add(_newItem.Key, _newItem.Value);
        }

        public override void Undo()
        {
            // Removes by key only, so whatever value is stored under the key at that point is
            // dropped.
            _dictionary.Remove(_newItem.Key);
        }
    }

} // LORVIVIO.Editor.Model namespace
