using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// IEnumerable extension methods.
    /// </summary>
    public static class EnumerableExtensions
    {
        #region Extensions
        /// <summary>
        /// Whether the sequence is empty.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// Whether no element of the sequence satisfies the predicate.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return !source.Any(predicate);
        }

        /// <summary>
        /// Runs the action on each element.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Runs the action on each element with its zero-based index.
        /// </summary>
        public static void ForEachWithIndex<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int index = 0;
            foreach (T item in source)
            {
                action(item, index++);
            }
        }

        /// <summary>
        /// The elements and, depth first, everything reachable from them through children; each
        /// element once, so cycles end.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            HashSet<T> seen = new HashSet<T>();
            Stack<IEnumerator<T>> stack = new Stack<IEnumerator<T>>();
            stack.Push(source.GetEnumerator());
            while (stack.Count > 0)
            {
                IEnumerator<T> current = stack.Peek();
                if (!current.MoveNext())
                {
                    stack.Pop().Dispose();
                    continue;
                }

                T item = current.Current;
                if (!seen.Add(item))
                    continue;

                yield return item;
                IEnumerable<T> itemChildren = children(item);
                if (itemChildren != null)
                    stack.Push(itemChildren.GetEnumerator());
            }
        }

        /// <summary>
        /// The distinct elements as a set.
        /// </summary>
        public static ISet<T> ToSet<T>(this IEnumerable<T> source)
        {
            return new HashSet<T>(source);
        }
        #endregion // Extensions
    }
}
