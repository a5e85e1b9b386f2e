using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LORVIVIO.Editor.Model
{

    /// <summary>
    /// Records a move or replace in a fixed-size collection. Add and Remove are rejected because
    /// they would change the size.
    /// </summary>
    internal class FixedSizedCollectionChange<T> : ChangeBase
    {
        private NotifyCollectionChangedAction _action;
        private IFixedSizedModelCollection<T> _collection;
        private int _newIndex;
        private List<T> _newItems;
        private int _oldIndex;
        private List<T> _oldItems;

        public FixedSizedCollectionChange(IFixedSizedModelCollection<T> collection, NotifyCollectionChangedEventArgs args)
        {
            if (args == null)
            {
                throw new SmartArgumentNullException(() => args);
            }

            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                throw new ArgumentException("Doesn't support add into a fixed collection");
            }

            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                throw new ArgumentException("Doesn't support remove from a fixed collection");
            }

            _collection = collection;
            _action = args.Action;
            _newIndex = args.NewStartingIndex;
            // Move uses both indexes; Replace uses only the new index.
            _oldIndex = args.OldStartingIndex;

            _newItems = new List<T>();
            _oldItems = new List<T>();

            if (args.NewItems != null)
            {
                // Items that are neither T nor null are skipped, so the lists can end up shorter
                // than the event's items.
                foreach (Object val in args.NewItems)
                {
                    // Make sure we only add the item if its the correct type, or if it is a
                    // null value otherwise bad things can happen when we try to add the item
                    // back into the collection.
                    if (val is T || val == null)
                    {
                        _newItems.Add((T)val);
                    }
                }
            }

            if (args.OldItems != null)
            {
                foreach (Object val in args.OldItems)
                {
                    // Make sure we only add the item if its the correct type, or if it is a
                    // null value otherwise bad things can happen when we try to add the item
                    // back into the collection.
                    if (val is T || val == null)
                    {
                        _oldItems.Add((T)val);
                    }
                }
            }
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
            if (_collection != null)
            {
                source = _collection.UndoEngineProvider;
            }

            int index = 0;
            List<Object> items = new List<Object>();
            // Move and Replace both report the new index and new items; any other action (Reset)
            // reports index 0 and an empty list.
            switch (_action)
            {
                case NotifyCollectionChangedAction.Move:
                    index = _newIndex;
                    items = new List<Object>(_newItems.Cast<Object>());
                    break;
                case NotifyCollectionChangedAction.Replace:
                    index = _newIndex;
                    items = new List<Object>(_newItems.Cast<Object>());
                    break;
            }

            return new UndoEngineCollectionChangedEventArgs(
                source,
                _collection,
                _action,
                index,
                items);
        }

        public override void Redo()
        {
            switch (_action)
            {
                case NotifyCollectionChangedAction.Move:
                    // Redo moves from the old index to the new one, and Undo moves back the other
                    // way.
                    _collection.Move(_oldIndex, _newIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    ((IList)_collection)[_newIndex] = _newItems[0];
                    break;
            }
        }

        public override void Undo()
        {
            switch (_action)
            {
                case NotifyCollectionChangedAction.Move:
                    _collection.Move(_newIndex, _oldIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    ((IList)_collection)[_newIndex] = _oldItems[0];
                    break;
            }
        }
    }

} // LORVIVIO.Editor.Model namespace
