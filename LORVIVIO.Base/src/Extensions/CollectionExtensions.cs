/*
 * Adds or removes a whole sequence on any ICollection, one item at a time unless the target is a
 * List.
 */
using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            // A List takes its own AddRange; other collections get one Add call per item.
            var listCollectoin = collection as List<T>;
            if (listCollectoin != null)
            {
                listCollectoin.AddRange(items);
            }
            else
            {
                foreach (T item in items)
                {
                    collection.Add(item);
                }
            }
        }

        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                // Each call removes at most one match, so removing [a] from [a, a] leaves [a].
                collection.Remove(item);
            }
        }
    }
}
