/*
 * Records the removal of key/value pairs from a dictionary so the undo engine can replay it. Undo
 * adds each saved pair back in list order, and Redo removes each one by key in reverse order. Each
 * constructor fixes the dictionary and the undo provider, so both replay methods work on one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.Model
{
    internal class DictionaryRemoveChange<TKey, TValue> : ChangeBase
    {
        /// <summary>
        /// These args carry only the target and a settable reason; they list neither the keys nor
        /// the removed pairs.
        /// </summary>
        private class ChangeEventArgs : IChangeEventArgs
        {
            private UndoEngineChangeEventReason _reason;
            private Object _target;

            public ChangeEventArgs(Object target)
            {
                _target = target;
            }

            public ChangeType ChangeType
            {
                get { return Model.ChangeType.Dictionary; }
            }

            public UndoEngineChangeEventReason Reason
            {
                get { return _reason; }
                set { _reason = value; }
            }

            public Object Target
            {
                get { return _target; }
            }
        }

        private readonly IUndoEngineProvider _undoEngine;
        private IDictionary<TKey, TValue> _dictionary;
        private List<KeyValuePair<TKey, TValue>> _oldItems;

        /// <summary>
        /// The undo provider comes from the model dictionary itself, and the direct cast requires
        /// the argument to also implement IDictionary.
        /// </summary>
        public DictionaryRemoveChange(IModelDictionary<TKey, TValue> dictionary, List<KeyValuePair<TKey, TValue>> items)
            : this(dictionary.UndoEngineProvider, (IDictionary<TKey, TValue>)dictionary, items)
        {
        }

        public DictionaryRemoveChange(IUndoEngineProvider undoEngine, IDictionary<TKey, TValue> dictionary, List<KeyValuePair<TKey, TValue>> items)
        {
            if (dictionary == null)
            {
                throw new SmartArgumentNullException(() => dictionary);
            }

            _undoEngine = undoEngine;
            _dictionary = dictionary;
            // The caller's list is kept, not copied, so later edits to that list change what Undo
            // and Redo replay.
            _oldItems = items;
        }

        public DictionaryRemoveChange(IModelDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> item)
            : this(dictionary.UndoEngineProvider, (IDictionary<TKey, TValue>)dictionary, item)
        {
        }

        public DictionaryRemoveChange(IUndoEngineProvider undoEngine, IDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> item)
        {
            if (dictionary == null)
            {
                throw new SmartArgumentNullException(() => dictionary);
            }

            _undoEngine = undoEngine;
            _dictionary = dictionary;
            // A single pair becomes a one-item list, so Redo and Undo run the same loop for both
            // constructor shapes.
            _oldItems = new List<KeyValuePair<TKey, TValue>>() { item };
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
            // Determine the object the change event will be raised on
            object source = null;
            // The constructors reject a null dictionary, so this test always passes and the source
            // is the stored provider, which may itself be null.
            if (_dictionary != null)
            {
                source = _undoEngine;
            }
            return new ChangeEventArgs(source);
        }

        public override void Redo()
        {
            foreach (var item in _oldItems.AsEnumerable().Reverse())
            {
                _dictionary.Remove(item.Key);
            }
        }

        public override void Undo()
        {
            foreach (var item in _oldItems)
            {
                // Under the IDictionary contract, Add throws if the key is already present, so
                // Undo expects every saved key to be absent.
                _dictionary.Add(item.Key, item.Value);
            }
        }
    } // DictionaryRemoveChange<TKey, TValue> {Class}

} // LORVIVIO.Editor.Model {Namespace}
