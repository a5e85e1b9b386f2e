using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for collections and single items.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the item unless the collection already holds it; true when it was added.
        /// </summary>
        public static bool AddIfUnique<T>(this ICollection<T> collection, T item)
        {
            if (collection.Contains(item))
            {
                return false;
            }
            collection.Add(item);
            return true;
        }

        /// <summary>
        /// A read-only view over the list: later changes to the list show through it.
        /// </summary>
        public static IReadOnlyCollection<T> AsReadOnlyCollection<T>(this IList<T> list)
        {
            return new ReadOnlyCollection<T>(list);
        }

        /// <summary>
        /// A sequence holding just this item.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }
    }
}
