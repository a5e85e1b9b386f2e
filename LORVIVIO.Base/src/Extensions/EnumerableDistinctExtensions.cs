using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// IEnumerable distinct-by-key extension methods.
    /// </summary>
    public static class EnumerableDistinctExtensions
    {
        #region Extensions
        /// <summary>
        /// The elements with distinct keys; the first element of each key is kept, in order.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            ISet<TKey> seen = new HashSet<TKey>();
            foreach (T item in source)
            {
                if (seen.Add(keySelector(item)))
                    yield return (item);
            }
        }
        #endregion // Extensions
    } // EnumerableDistinctExtensions class
} // LORVIVIO.Base.Extensions namespace
