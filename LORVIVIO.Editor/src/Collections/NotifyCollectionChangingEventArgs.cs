using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Collections
{
    /// <summary>
    /// Provides data for a changing events.
    /// </summary>
    public class NotifyCollectionChangingEventArgs : EventArgs
    {
        #region Fields
        /// <summary>
        /// The private field for the <see cref="Action"/> property.
        /// </summary>
        private NotifyCollectionChangingAction _action;

        /// <summary>
        /// The private field for the <see cref="ChangedItems"/> property.
        /// </summary>
        private List<object> _changedItems;

        /// <summary>
        /// The private field for the <see cref="StartingIndex"/> property.
        /// </summary>
        private int _startingIndex;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="NotifyCollectionChangingEventArgs"/> class.
        /// </summary>
        /// <param name="action">
        /// The action that will be performed to the collection.
        /// </param>
        /// <param name="changedItem">The item that is going to be changed.</param>
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction action, object changedItem)
        {
            // With no index given, StartingIndex stays 0 rather than a "no index" marker.
            _action = action;
            _changedItems = new List<object>();
            // A single null item is still stored, giving ChangedItems a count of one.
            _changedItems.Add(changedItem);
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="NotifyCollectionChangingEventArgs"/> class.
        /// </summary>
        /// <param name="action">
        /// The action that will be performed to the collection.
        /// </param>
        /// <param name="changedItem">The item that is going to be changed.</param>
        /// <param name="index">The zero-based index specifying where the change occurred.</param>
        public NotifyCollectionChangingEventArgs(
            NotifyCollectionChangingAction action,
            object changedItem,
            int index)
        {
            _action = action;
            _changedItems = new List<object>();
            _changedItems.Add(changedItem);
            _startingIndex = index;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="NotifyCollectionChangingEventArgs"/> class.
        /// </summary>
        /// <param name="action">
        /// The action that will be performed to the collection.
        /// </param>
        /// <param name="changedItems">The items that are returned from the event.</param>
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction action, IList<object> changedItems)
        {
            _action = action;
            // The items are copied, so later edits to the caller's list are not seen here. A null
            // list throws ArgumentNullException from the List constructor.
            _changedItems = new List<object>(changedItems);
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="NotifyCollectionChangingEventArgs"/> class.
        /// </summary>
        /// <param name="action">
        /// The action that will be performed to the collection.
        /// </param>
        /// <param name="changedItems">The items that are returned from the event.</param>
        /// <param name="index">The zero-based index specifying where the change occurred.</param>
        public NotifyCollectionChangingEventArgs(
            NotifyCollectionChangingAction action,
            IList<object> changedItems,
            int index)
        {
            _action = action;
            _changedItems = new List<object>(changedItems);
            _startingIndex = index;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the action that is being performed to the collection.
        /// </summary>
        public NotifyCollectionChangingAction Action
        {
            get { return _action; }
        }

        /// <summary>
        /// Gets the items that are being changed.
        /// </summary>
        public List<object> ChangedItems
        {
            // This returns the internal list itself, so handlers that modify it change what every
            // later handler sees.
            get { return _changedItems; }
        }

        /// <summary>
        /// Gets the zero-based index specifying where the change starts.
        /// </summary>
        public int StartingIndex
        {
            get { return _startingIndex; }
        }
        #endregion
    } // LORVIVIO.Editor.Collections.NotifyCollectionChangingEventArgs {Class}
} // LORVIVIO.Editor.Collections {Namespace}
