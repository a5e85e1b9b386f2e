/*
 * Drains a ConcurrentBag with repeated TryTake, appending each taken item to a list; EmptyToList
 * does this into a new List.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    public static class ConcurrentBagExtensions
    {
        public static void EmptyIntoList<T>(this ConcurrentBag<T> bag, ref IList<T> list)
        {
            T val;
            // Stops at the first failed take, so items added concurrently may also be taken; the
            // list order is not the insertion order.
            while (bag.TryTake(out val))
            {
                list.Add(val);
            }
        }

        public static IList<T> EmptyToList<T>(this ConcurrentBag<T> bag)
        {
            IList<T> list = new List<T>();
            bag.EmptyIntoList(ref list);

            return list;
        }
    }
}
