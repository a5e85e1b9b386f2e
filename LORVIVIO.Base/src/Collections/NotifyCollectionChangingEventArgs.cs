namespace LORVIVIO.Base.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Data of the CollectionChanging event: the change that is about to happen.
    /// </summary>
    public class NotifyCollectionChangingEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// The action that is going to be performed on the collection.
        /// </summary>
        public NotifyCollectionChangingAction Action
        {
            get;
            private set;
        }

        /// <summary>
        /// The items that are going to change.
        /// </summary>
        public IList<Object> ChangedItems
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A change of the given items.
        /// </summary>
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction action, IList<Object> changedItems)
        {
            this.Action = action;
            this.ChangedItems = new List<Object>(changedItems ?? new Object[0]);
        }
        #endregion // Constructor(s)
    }
}
