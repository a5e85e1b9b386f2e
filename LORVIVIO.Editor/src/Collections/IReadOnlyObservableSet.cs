using System.Collections;
using System.Collections.Specialized;

namespace LORVIVIO.Editor.Collections
{
    /// <summary>
    /// Defines a read-only set collection that provides a notification event when the underlying
    /// collection has changed.
    /// </summary>
    public interface IReadOnlyObservableSet : IEnumerable, INotifyCollectionChanged
    {
        #region Properties
        /// <summary>
        /// Gets the number of elements contained in the set.
        /// </summary>
        int Count { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Determines whether the collection contains the specified item.
        /// </summary>
        /// <param name="item">The item being checked for containment.</param>
        /// <returns>True if the collection contains the specified item; otherwise, false.</returns>
        bool Contains(object item);
        #endregion // Methods
    } // LORVIVIO.Editor.Collections.IReadOnlyObservableSet
} // LORVIVIO.Editor.Collections
