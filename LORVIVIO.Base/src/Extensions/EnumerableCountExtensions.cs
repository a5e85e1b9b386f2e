using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// IEnumerable count extension methods.
    /// </summary>
    public static class EnumerableCountExtensions
    {
        #region Extensions
        /// <summary>
        /// Whether the sequence holds at least count items (stops enumerating once it has seen them).
        /// </summary>
        public static bool HasAtLeast<T>(this IEnumerable<T> source, int count)
        {
            if (count <= 0)
                return (true);
            int seen = 0;
            foreach (T item in source)
            {
                if (++seen >= count)
                    return (true);
            }
            return (false);
        }
        #endregion // Extensions
    } // EnumerableCountExtensions
} // LORVIVIO.Base.Extensions namespace
