using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content.Algorithm
{
    /// <summary>
    /// An IComparer implementation that can be used to sort IProcess objects
    /// into an execution order based on dependencies.  Example usage is:
    /// 
    ///   IProcessCollection processorCollection = ...;
    ///   ProcessExecOrderComparer comparer = new ProcessExecOrderComparer();
    ///   List.Sort(comparer);
    ///   
    /// </summary>
    public class ProcessExecOrderComparer : IComparer<IProcess>
    {
        #region Properties and Instance Variables
        /// <summary>
        /// Cache of the recursive dependencies for each process.
        /// </summary>
        private IDictionary<IProcess, ISet<IProcess>> m_recursiveDependenciesCache;
        #endregion // Properties and Instance Variables

        #region Constructor(s)
        public ProcessExecOrderComparer()
        {
            // With this constructor the cache stays empty, so every comparison recomputes the
            // recursive dependencies through DependsOn.
            m_recursiveDependenciesCache = new Dictionary<IProcess,
                ISet<IProcess>>();
        }

        /// <summary>
        /// Optimization constructor that takes a pre-computed dependency graph
        /// to improve the sort efficiency.
        /// </summary>
        public ProcessExecOrderComparer(IEnumerable<KeyValuePair<IProcess,
            IEnumerable<IProcess>>> recursive)
        {
            m_recursiveDependenciesCache = new Dictionary<IProcess,
                ISet<IProcess>>();
            foreach (KeyValuePair<IProcess, IEnumerable<IProcess>> d in recursive)
            {
                // Dictionary.Add throws on a duplicate key. Values are copied into HashSets so
                // that the Contains calls in Compare are O(1).
                m_recursiveDependenciesCache.Add(d.Key,
                    new HashSet<IProcess>(d.Value));
            }
        }

        /// <summary>
        /// Optimization constructor that takes a pre-computed dependency graph
        /// to improve the sort efficiency.
        /// </summary>
        public ProcessExecOrderComparer(IDictionary<IProcess,
            IEnumerable<IProcess>> recursive)
        {
            m_recursiveDependenciesCache = new Dictionary<IProcess,
                ISet<IProcess>>();
            foreach (KeyValuePair<IProcess, IEnumerable<IProcess>> d in recursive)
            {
                m_recursiveDependenciesCache.Add(d.Key, new HashSet<IProcess>(d.Value));
            }
        }

        /// <summary>
        /// Optimization constructor that takes a pre-computed dependency graph
        /// to improve the sort efficiency.
        /// </summary>
        public ProcessExecOrderComparer(
            IDictionary<IProcess, ICollection<IProcess>> recursive)
        {
            m_recursiveDependenciesCache = new Dictionary<IProcess,
                ISet<IProcess>>();
            foreach (KeyValuePair<IProcess, ICollection<IProcess>> d in recursive)
            {
                m_recursiveDependenciesCache.Add(d.Key,
                    new HashSet<IProcess>(d.Value));
            }
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Sorting comparison routine.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public int Compare(IProcess a, IProcess b)
        {
            // We compute the recursive dependency graph if it's not cached
            // already.
            IEnumerable<IProcess> aDependencies = GetProcessDependencies(a);
            // Dependencies are recursive, so a indirect chain such as a→c→b still counts as "a
            // depends on b".
            IEnumerable<IProcess> bDependencies = GetProcessDependencies(b);

            // Cyclic detection test.
            if (aDependencies.Contains(b) && bDependencies.Contains(a))
            {
                // This only catches a cycle that passes through both a and b.
                throw (new ContentException(
                    "Recursive dependency between two content nodes."));
            }

            if (aDependencies.Contains(b))
            {
                // A process sorts after anything it depends on, so dependencies run first.
                return (1);
            }
            else if (bDependencies.Contains(a))
            {
                return (-1);
            }
            else
            {
                // Unrelated processes are ordered by their number of recursive dependencies. A
                // dependent always has more than what it depends on, so the order stays transitive.
                return (aDependencies.Distinct().Count().CompareTo(
                    bDependencies.Distinct().Count()));
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Return the recursive dependencies of a process; cached if available.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private IEnumerable<IProcess> GetProcessDependencies(IProcess process)
        {
            if (m_recursiveDependenciesCache.ContainsKey(process))
            {
                return (m_recursiveDependenciesCache[process]);
            }
            else
            {
                // This result is not stored in the cache, so an uncached process is walked again
                // on every comparison.
                return (process.DependsOn(DependencyTrackMode.Recursive));
            }
        }
        #endregion // Private Methods
    }
}
