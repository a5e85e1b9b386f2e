using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Describes a change to a collection made through the <see cref="UndoEngine"/>.
    /// </summary>
    public class UndoEngineCollectionChangedEventArgs : IChangeEventArgs
    {
        #region Fields
        private readonly NotifyCollectionChangedAction _action;
        private readonly Object _collection;
        private readonly int _index;
        private readonly IList<Object> _items;
        private readonly Object _target;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="UndoEngineCollectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="target">The object the change event is raised on.</param>
        /// <param name="collection">The collection that changed.</param>
        /// <param name="action">The kind of change.</param>
        /// <param name="index">The index of the change.</param>
        /// <param name="items">The items involved.</param>
        public UndoEngineCollectionChangedEventArgs(
            Object target, Object collection, NotifyCollectionChangedAction action, int index, IList<Object> items)
        {
            _target = target;
            _collection = collection;
            _action = action;
            _index = index;
            _items = items;
        }
        #endregion

        #region Properties
        /// <summary>Gets the kind of change.</summary>
        public NotifyCollectionChangedAction Action
        {
            get { return _action; }
        }

        /// <summary>Gets the kind of object changed.</summary>
        public ChangeType ChangeType
        {
            get { return ChangeType.Collection; }
        }

        /// <summary>Gets the collection that changed.</summary>
        public Object Collection
        {
            get { return _collection; }
        }

        /// <summary>Gets the index of the change.</summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>Gets the items involved in the change.</summary>
        public IList<Object> Items
        {
            get { return _items; }
        }

        /// <summary>Gets or sets the reason for the change.</summary>
        public UndoEngineChangeEventReason Reason { get; set; }

        /// <summary>Gets the object the change event is raised on.</summary>
        public Object Target
        {
            get { return _target; }
        }
        #endregion
    } // LORVIVIO.Editor.Model.UndoEngineCollectionChangedEventArgs {Class}

    /// <summary>
    /// Describes a change to a dictionary made through the <see cref="UndoEngine"/>.
    /// </summary>
    public class UndoEngineDictionaryChangedEventArgs : IChangeEventArgs
    {
        #region Fields
        private readonly NotifyCollectionChangedAction _action;
        private readonly Object _dictionary;
        private readonly IList<Object> _items;
        private readonly Object _key;
        private readonly Object _target;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="UndoEngineDictionaryChangedEventArgs"/> class.
        /// </summary>
        /// <param name="target">The object the change event is raised on.</param>
        /// <param name="dictionary">The dictionary that changed.</param>
        /// <param name="action">The kind of change.</param>
        /// <param name="key">The key of the changed entry.</param>
        /// <param name="items">The items involved.</param>
        public UndoEngineDictionaryChangedEventArgs(
            Object target, Object dictionary, NotifyCollectionChangedAction action, Object key, IList<Object> items)
        {
            _target = target;
            _dictionary = dictionary;
            _action = action;
            _key = key;
            _items = items;
        }
        #endregion

        #region Properties
        /// <summary>Gets the kind of change.</summary>
        public NotifyCollectionChangedAction Action
        {
            get { return _action; }
        }

        /// <summary>Gets the kind of object changed.</summary>
        public ChangeType ChangeType
        {
            get { return ChangeType.Dictionary; }
        }

        /// <summary>Gets the dictionary that changed.</summary>
        public Object Dictionary
        {
            get { return _dictionary; }
        }

        /// <summary>Gets the items involved in the change.</summary>
        public IList<Object> Items
        {
            get { return _items; }
        }

        /// <summary>Gets the key of the changed entry.</summary>
        public Object Key
        {
            get { return _key; }
        }

        /// <summary>Gets or sets the reason for the change.</summary>
        public UndoEngineChangeEventReason Reason { get; set; }

        /// <summary>Gets the object the change event is raised on.</summary>
        public Object Target
        {
            get { return _target; }
        }
        #endregion
    } // LORVIVIO.Editor.Model.UndoEngineDictionaryChangedEventArgs {Class}
} // LORVIVIO.Editor.Model {Namespace}
