using System;

namespace LORVIVIO.Editor.Collections
{
    /// <summary>
    /// Represents the types of changes to a collection.
    /// </summary>
    public enum NotifyCollectionChangingAction
    {
        /// <summary>
        /// Indicates that an item is going to be added to the collection.
        /// </summary>
        Add,

        /// <summary>
        /// Indicates that an item is going to be removed from the collection.
        /// </summary>
        Remove,

        /// <summary>
        /// Indicates that an item is going to be replaced within the collection with a
        /// new item.
        /// </summary>
        Replace,

        /// <summary>
        /// Indicates that the whole collection's contents are going to be cleared.
        /// </summary>
        Reset
    } // LORVIVIO.Editor.Collections.NotifyCollectionChangingActions {Enum}
} // LORVIVIO.Editor.Collections {Namespace}
