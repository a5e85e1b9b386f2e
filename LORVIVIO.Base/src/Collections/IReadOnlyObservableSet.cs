namespace LORVIVIO.Base.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;

    /// <summary>
    /// Describes a read only observable set.
    /// </summary>
    public interface IReadOnlyObservableSet : IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// Gets the number of items in the set.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Determines whether the set contains the specified item.
        /// </summary>
        /// <param name="item">
        /// The object to locate in the set
        /// </param>
        /// <returns>
        /// True if item is found in the set; otherwise, false.
        /// </returns>
        bool Contains(Object item);
    }
} // LORVIVIO.Base.Collections
