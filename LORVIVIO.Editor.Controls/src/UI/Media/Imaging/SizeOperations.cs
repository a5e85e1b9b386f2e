using System;
using System.Linq;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Picks one item from a set of candidates for a requested size.
    /// </summary>
    public static class SizeOperations
    {
        /// <summary>
        ///   Gets the most optimal size for this array, trying to get the vector first if there is one, if not get
        ///   the largest available.
        /// </summary>
        /// <typeparam name="T">
        ///   The type of elements this array contains.
        /// </typeparam>
        /// <param name="items">
        ///   The array whose most optimal item is to be returned.
        /// </param>
        /// <param name="size">
        ///   The size required by the framework.
        /// </param>
        /// <param name="sizeFunc">
        ///   A delegate pointing at the method that will return the size associated with the element that is passed in.
        /// </param>
        /// <param name="vectorFunc">
        ///   A delegate pointing at the method that will determine whether the element that is passed in is a vector resource.
        /// </param>
        /// <returns>
        ///   A member from this array that contains the most optimal element for the specified arguments; or null if the
        ///   array contains no items.
        /// </returns>
        public static T GetOptimalForSize<T>(
            this T[] items,
            int size,
            Func<T, int> sizeFunc,
            Func<T, bool> vectorFunc)
            where T : class
        {
            // A null or empty array gives null; callers wanting a non-null result must check
            // first.
            if (items == null || items.Length == 0)
            {
                return null;
            }

            T currentItem = items[0];
            T optimalItem = (vectorFunc(currentItem) ? currentItem : null);
            int currentSize = sizeFunc(currentItem);
            // An exact match on the first item returns at once, even if a later item is a vector.
            if (sizeFunc(currentItem) == size)
            {
                return currentItem;
            }

            for (int i = 1; i < items.Length; i++)
            {
                T nextItem = items[i];
                int nextItemSize = sizeFunc(nextItem);

                // If the next item is the exact size we need return it now
                if (nextItemSize == size)
                {
                    return nextItem;
                }

                if (vectorFunc(nextItem))
                {
                    optimalItem = nextItem;
                }

                // Otherwise try and work out which is the item we should be using
                if (nextItemSize > size)
                {
                    // Get the lowest sized item above the requested size
                    if (currentSize < size || currentSize > nextItemSize)
                    {
                        currentItem = nextItem;
                        currentSize = nextItemSize;
                    }
                }
                else if (nextItemSize > currentSize)
                {
                    currentItem = nextItem;
                    currentSize = nextItemSize;
                }
            }

            // When any vector was seen (and no exact size was met) the last vector wins over the
            // size choice.
            if (optimalItem != null)
            {
                return optimalItem;
            }

            return currentItem;
        }
    }
}
