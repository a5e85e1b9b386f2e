using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Comparer
{
    /// <summary>
    /// Orders items after the items they depend on. Items are compared by the length of their
    /// longest dependency chain, which is a total order, so any sort gives a dependency order.
    /// </summary>
    public class TopologicalComparer<T> : IComparer<T>
    {
        #region Member Data
        /// <summary>
        /// The dependencies of an item.
        /// </summary>
        private readonly Func<T, IEnumerable<T>> _dependencies;

        /// <summary>
        /// Chain lengths computed so far.
        /// </summary>
        private readonly Dictionary<T, int> _depths;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dependencies">The items an item depends on (direct or all).</param>
        public TopologicalComparer(Func<T, IEnumerable<T>> dependencies)
        {
            if (dependencies == null)
                throw new ArgumentNullException("dependencies");

            this._dependencies = dependencies;
            this._depths = new Dictionary<T, int>();
        }
        #endregion // Constructor(s)

        #region IComparer
        /// <summary>
        /// Negative when x comes first, positive when y does.
        /// </summary>
        public int Compare(T x, T y)
        {
            return this.GetDepth(x, new HashSet<T>()).CompareTo(this.GetDepth(y, new HashSet<T>()));
        }
        #endregion // IComparer

        #region Private Methods
        /// <summary>
        /// Length of the longest dependency chain below the item (0 without dependencies); a
        /// dependency met again on its own chain (a cycle) counts as no dependency.
        /// </summary>
        private int GetDepth(T item, HashSet<T> chain)
        {
            int depth;
            if (this._depths.TryGetValue(item, out depth))
                return depth;

            chain.Add(item);
            depth = 0;
            foreach (T dependency in this._dependencies(item) ?? Enumerable.Empty<T>())
            {
                if (!chain.Contains(dependency))
                    depth = System.Math.Max(depth, this.GetDepth(dependency, chain) + 1);
            }
            chain.Remove(item);

            this._depths[item] = depth;
            return depth;
        }
        #endregion // Private Methods
    }
}
