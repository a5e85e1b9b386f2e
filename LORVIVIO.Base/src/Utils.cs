using System;

namespace LORVIVIO.Base
{

    /// <summary>
    /// Miscellaneous math utility functions.
    /// </summary>
    public static class Utils
    {
        #region Controller Method(s)

        /// <summary>
        /// Gets the index of the maximum item in the list.
        /// </summary>
        /// <param name="args">Items to search.</param>
        /// <returns>Index of the first occurrence of the maximum item.</returns>
        public static int MaximumIndex<T>(params T[] args)
            where T : struct, System.IComparable, System.IEquatable<T>
        {
            // An empty array throws IndexOutOfRangeException here, and a null array throws
            // NullReferenceException.
            T max = args[0];
            int maxIndex = 0;
            int arrIndex = 0;

            foreach (T item in args)
            {
                // Strict greater-than keeps the first of tied maxima; for example, {3, 7, 7}
                // returns 1.
                if (item.CompareTo(max) > 0)
                {
                    max = item;
                    maxIndex = arrIndex;
                }
                ++arrIndex;
            }
            return maxIndex;
        }
        #endregion
    }

} // namespace LORVIVIO.Base
