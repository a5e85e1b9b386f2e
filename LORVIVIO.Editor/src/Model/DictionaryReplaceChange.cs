using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORVIVIO.Editor.Model
{

    /// <summary>
    /// Records a value being replaced under an existing key, keeping both the old and the new
    /// value.
    /// </summary>
    internal class DictionaryReplaceChange<TKey, TValue> : ChangeBase
    {
        private readonly IUndoEngineProvider _undoEngine;
        private IDictionary<TKey, TValue> _dictionary;
        private TKey _key;
        private TValue _newValue;
        private TValue _oldValue;

        /// <summary>
        /// The dictionary must also implement IDictionary; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public DictionaryReplaceChange(IModelDictionary<TKey, TValue> dictionary, TKey key, TValue oldValue, TValue newValue)
            : this(dictionary.UndoEngineProvider, (IDictionary<TKey, TValue>)dictionary, key, oldValue, newValue)
        {
        }

        public DictionaryReplaceChange(IUndoEngineProvider undoEngine, IDictionary<TKey, TValue> dictionary,
            TKey key, TValue oldValue, TValue newValue)
        {
            if (dictionary == null)
            {
                throw new SmartArgumentNullException(() => dictionary);
            }

            _undoEngine = undoEngine;
            _dictionary = dictionary;
            _key = key;
            _oldValue = oldValue;
            _newValue = newValue;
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
            if (_dictionary != null)
            {
                source = _undoEngine;
            }

            List<object> oldItems = new List<object>();
            // Reads the value currently stored in the dictionary rather than _oldValue, so the
            // reported item depends on whether Undo or Redo ran last. The indexer throws if the
            // key is missing.
            oldItems.Add(_dictionary[_key]);

            return new UndoEngineDictionaryChangedEventArgs(
                source,
                _dictionary,
                NotifyCollectionChangedAction.Replace,
                _key,
                oldItems);
        }

        public override void Redo()
        {
            // The indexer setter adds the key if it is absent, so this never throws for a missing
            // key.
            _dictionary[_key] = _newValue;
        }

        public override void Undo()
        {
            // Restores the value captured at construction, whatever was stored under the key in
            // between.
            _dictionary[_key] = _oldValue;
        }
    }

} // LORVIVIO.Editor.Model namespace
