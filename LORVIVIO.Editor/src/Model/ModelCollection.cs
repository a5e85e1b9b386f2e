using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// A collection inside a model. It raises collection and property change events, and every
    /// change made while its provider has an undo engine is recorded there, so it can be undone
    /// and redone.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    [DebuggerDisplay("Count = {Count}")]
    public class ModelCollection<T> :
        Collection<T>,
        IModelCollection<T>,
        IModelCollection,
        INotifyCollectionChanged,
        INotifyPropertyChanged,
        IUndoEngineContainerProvider
    {
        #region Fields
        private IUndoEngineProvider _undoProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new empty instance whose changes are not recorded.
        /// </summary>
        public ModelCollection()
        {
        }

        /// <summary>
        /// Initialises a new empty instance whose changes are recorded by the provider's engine.
        /// </summary>
        public ModelCollection(IUndoEngineProvider undoProvider)
        {
            _undoProvider = undoProvider;
        }

        /// <summary>
        /// Initialises a new empty instance with the specified initial capacity.
        /// </summary>
        public ModelCollection(IUndoEngineProvider undoProvider, int capacity)
            : base(new List<T>(capacity))
        {
            _undoProvider = undoProvider;
        }

        /// <summary>
        /// Initialises a new instance holding the specified items.
        /// </summary>
        public ModelCollection(IEnumerable<T> collection)
            : base(new List<T>(collection))
        {
        }

        /// <summary>
        /// Initialises a new instance holding the specified items, whose changes are recorded by
        /// the provider's engine.
        /// </summary>
        public ModelCollection(IUndoEngineProvider undoProvider, IEnumerable<T> collection)
            : base(new List<T>(collection))
        {
            _undoProvider = undoProvider;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when items are added, removed, replaced or moved.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Occurs when the count or the items change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the provider of the undo engine that records changes to this collection.
        /// </summary>
        public IUndoEngineProvider UndoEngineProvider
        {
            get { return _undoProvider; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds the items to the end of the collection as one change.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            this.Insert(this.Count, (IList<T>)items.ToList());
        }

        /// <summary>
        /// Inserts the items at the specified index as one change.
        /// </summary>
        public void Insert(int index, IList<T> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            this.OnItemsAdded(items, index);
            List<T> added = items.ToList();
            for (int i = 0; i < added.Count; i++)
            {
                this.Items.Insert(index + i, added[i]);
            }

            this.OnChanged(new CollectionChange(this, NotifyCollectionChangedAction.Add, index, index, added));
        }

        /// <summary>
        /// Inserts the items at the specified index as one change.
        /// </summary>
        public void Insert(int index, IList items)
        {
            if (items == null)
            {
                return;
            }

            this.Insert(index, (IList<T>)items.Cast<T>().ToList());
        }

        /// <summary>
        /// Moves the item at one index to another.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
            {
                return;
            }

            T item = this.Items[oldIndex];
            this.Items.RemoveAt(oldIndex);
            this.Items.Insert(newIndex, item);
            this.OnChanged(new CollectionChange(this, NotifyCollectionChangedAction.Move, oldIndex, newIndex, new List<T> { item }));
        }

        /// <summary>
        /// Moves the specified item to a new index.
        /// </summary>
        public void Move(T item, int newIndex)
        {
            this.Move(this.IndexOf(item), newIndex);
        }

        /// <summary>
        /// Removes a range of items as one change.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            if (count <= 0)
            {
                return;
            }

            List<T> removed = this.Items.Skip(index).Take(count).ToList();
            for (int i = 0; i < count; i++)
            {
                this.Items.RemoveAt(index);
            }

            this.OnChanged(new CollectionChange(this, NotifyCollectionChangedAction.Remove, index, index, removed));
        }

        /// <summary>
        /// Replaces the item at the specified index.
        /// </summary>
        public void Replace(int index, T newItem)
        {
            this.SetItem(index, newItem);
        }

        /// <summary>
        /// Sets the provider of the undo engine used by this collection.
        /// </summary>
        public void SetUndoEngineProvider(IUndoEngineProvider undoProvider)
        {
            _undoProvider = undoProvider;
        }

        /// <summary>
        /// Called before an item is added; derived classes can check it.
        /// </summary>
        protected virtual void OnItemAdded(object item, int index)
        {
        }

        /// <summary>
        /// Called before an item is replaced; derived classes can check the new item.
        /// </summary>
        protected virtual void OnItemReplaced(object newItem, object oldItem, int index)
        {
        }

        /// <summary>
        /// Called before several items are added; derived classes can check them.
        /// </summary>
        protected virtual void OnItemsAdded(IEnumerable<T> items, int index)
        {
        }

        /// <inheritdoc />
        protected override void ClearItems()
        {
            List<T> removed = this.Items.ToList();
            base.ClearItems();
            if (removed.Count > 0)
            {
                this.OnChanged(new CollectionChange(this, NotifyCollectionChangedAction.Remove, 0, 0, removed));
            }
        }

        /// <inheritdoc />
        protected override void InsertItem(int index, T item)
        {
            this.OnItemAdded(item, index);
            base.InsertItem(index, item);
            this.OnChanged(new CollectionChange(this, NotifyCollectionChangedAction.Add, index, index, new List<T> { item }));
        }

        /// <inheritdoc />
        protected override void RemoveItem(int index)
        {
            T item = this.Items[index];
            base.RemoveItem(index);
            this.OnChanged(new CollectionChange(this, NotifyCollectionChangedAction.Remove, index, index, new List<T> { item }));
        }

        /// <inheritdoc />
        protected override void SetItem(int index, T item)
        {
            T oldItem = this.Items[index];
            this.OnItemReplaced(item, oldItem, index);
            base.SetItem(index, item);
            CollectionChange change = new CollectionChange(
                this, NotifyCollectionChangedAction.Replace, index, index, new List<T> { item });
            change.OldItem = oldItem;
            this.OnChanged(change);
        }

        /// <summary>
        /// Raises the change events and records the change on the undo engine.
        /// </summary>
        private void OnChanged(CollectionChange change)
        {
            PropertyChangedEventHandler propertyHandler = this.PropertyChanged;
            if (propertyHandler != null)
            {
                if (change.Action != NotifyCollectionChangedAction.Replace && change.Action != NotifyCollectionChangedAction.Move)
                {
                    propertyHandler(this, new PropertyChangedEventArgs("Count"));
                }

                propertyHandler(this, new PropertyChangedEventArgs("Item[]"));
            }

            NotifyCollectionChangedEventHandler handler = this.CollectionChanged;
            if (handler != null)
            {
                handler(this, change.CreateCollectionChangedArgs());
            }

            UndoEngine engine = _undoProvider?.UndoEngine;
            if (engine != null && !engine.PerformingEvent)
            {
                engine.CreateUndoEvent(change);
            }
        }
        #endregion

        #region IModelCollection Interface
        void IModelCollection.Add(object item)
        {
            this.Add((T)item);
        }

        object IModelCollection.ElementAt(int index)
        {
            return this[index];
        }

        void IModelCollection.SetElementAt(int index, object value)
        {
            this[index] = (T)value;
        }
        #endregion

        #region Classes
        /// <summary>
        /// A change to the collection: items added, removed, replaced or moved at an index.
        /// </summary>
        private class CollectionChange : ChangeBase
        {
            private readonly ModelCollection<T> _collection;
            private readonly List<T> _items;
            private readonly int _newIndex;
            private readonly int _oldIndex;

            public CollectionChange(
                ModelCollection<T> collection, NotifyCollectionChangedAction action, int oldIndex, int newIndex, List<T> items)
            {
                _collection = collection;
                this.Action = action;
                _oldIndex = oldIndex;
                _newIndex = newIndex;
                _items = items;
            }

            public NotifyCollectionChangedAction Action { get; }

            public T OldItem { get; set; }

            public NotifyCollectionChangedEventArgs CreateCollectionChangedArgs()
            {
                switch (this.Action)
                {
                    case NotifyCollectionChangedAction.Replace:
                        return new NotifyCollectionChangedEventArgs(this.Action, _items[0], this.OldItem, _newIndex);
                    case NotifyCollectionChangedAction.Move:
                        return new NotifyCollectionChangedEventArgs(this.Action, _items[0], _newIndex, _oldIndex);
                    default:
                        return new NotifyCollectionChangedEventArgs(this.Action, (IList)_items, _newIndex);
                }
            }

            public override IChangeEventArgs CreateChangeArguments()
            {
                return new UndoEngineCollectionChangedEventArgs(
                    _collection.UndoEngineProvider, _collection, this.Action, _newIndex, _items.Cast<object>().ToList());
            }

            public override void Redo()
            {
                switch (this.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        _collection.Insert(_newIndex, (IList<T>)_items);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        _collection.RemoveRange(_newIndex, _items.Count);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        _collection[_newIndex] = _items[0];
                        break;
                    case NotifyCollectionChangedAction.Move:
                        _collection.Move(_oldIndex, _newIndex);
                        break;
                }
            }

            public override void Undo()
            {
                switch (this.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        _collection.RemoveRange(_newIndex, _items.Count);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        _collection.Insert(_newIndex, (IList<T>)_items);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        _collection[_newIndex] = this.OldItem;
                        break;
                    case NotifyCollectionChangedAction.Move:
                        _collection.Move(_newIndex, _oldIndex);
                        break;
                }
            }
        }
        #endregion
    } // LORVIVIO.Editor.Model.ModelCollection{T} {Class}
} // LORVIVIO.Editor.Model {Namespace}
