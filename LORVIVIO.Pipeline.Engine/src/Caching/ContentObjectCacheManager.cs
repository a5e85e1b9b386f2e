using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Engine.Caching
{

    /// <summary>
    /// Caches expensive content behaviours to prevent thrashing and duplication.
    /// </summary>
    internal sealed class ContentObjectCacheManager
    {

        #region Properties
        /// <summary>
        /// The number of processes with cache entries.
        /// </summary>
        public int ProcessBuildEntryCount
        {
            get { return (m_ProcessBuildTable.Count); }
        }

        /// <summary>
        /// The number of content node last modified times with cache entries.
        /// </summary>
        public int NodeModifiedTimeEntryCount
        {
            get { return (m_NodeModifiedCacheTable.Count); }
        }
        #endregion // Properties
        
        #region Constructor(s)
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ContentObjectCacheManager()
        {
            // Both tables key on object equality of the interface instances, so two distinct
            // objects for the same content are cached separately unless their types override
            // Equals and GetHashCode.
            m_ProcessBuildTable = new Dictionary<IProcess, bool>();
            m_NodeModifiedCacheTable = new Dictionary<IContentNode, DateTime>();
        }
        #endregion // Constructor(s)

        #region Process Build Results Cache

        /// <summary>
        /// Create or modify a process build result entry in the cache.
        /// </summary>
        public void ModifyProcessBuildEntry(IProcess process, bool build)
        {
            // Overwrites any earlier result for the process; a null process throws
            // ArgumentNullException.
            m_ProcessBuildTable[process] = build;
        }

        /// <summary>
        /// Read a process build result entry from the cache.
        /// </summary>
        public bool ReadProcessBuildEntry(IProcess process)
        {
            // An uncached process reads as false, the same as a cached "no build", so callers must
            // use HasProcessBuildEntry to tell the two apart.
            if (!HasProcessBuildEntry(process))
                return (false);

            return (m_ProcessBuildTable[process]);
        }

        /// <summary>
        /// Query whether a process build entry is present in the cache.
        /// </summary>
        public bool HasProcessBuildEntry(IProcess process)
        {
            return (m_ProcessBuildTable.ContainsKey(process));
        }
        #endregion // Process Build Results Cache

        #region IContentNode Modified Time Cache

        /// <summary>
        /// Cache the last modified timestamps of a set of nodes.
        /// </summary>
        public void CacheNodeModifiedTimeEntry(IEnumerable<IContentNode> nodes, bool force)
        {
            // Nodes that are not IFilesystemNode are skipped silently, matching the single-node
            // overload; a null sequence throws ArgumentNullException from OfType.
            IEnumerable<IFilesystemNode> fsNodes = nodes.OfType<IFilesystemNode>();
            foreach (IFilesystemNode node in fsNodes)
            {
                // Every IFilesystemNode is an IContentNode, so the node serves as the cache key
                // as it is.
                IContentNode contentNode = node;
                // Without force, an existing timestamp is kept, so the filesystem is touched once
                // per node until the entry is forced or cleared.
                if (!force && m_NodeModifiedCacheTable.ContainsKey(contentNode))
                    continue;

                // The indexer assignment creates or overwrites, so forcing a refresh never throws
                // on a duplicate key.
                m_NodeModifiedCacheTable[contentNode] = node.GetModifiedTimestamp();
            }
        }

        /// <summary>
        /// Cache a nodes last modified timestamp.
        /// </summary>
        /// <param name="node">IContentNode</param>
        public void CacheNodeModifiedTimeEntry(IContentNode node, bool force)
        {
            if (!(node is IFilesystemNode))
                return; // Only IFilesystemNode-derived objects supported.
            if (!force && m_NodeModifiedCacheTable.ContainsKey(node))
                return; // Entry is already cached (user hasn't forced re-cache).

            m_NodeModifiedCacheTable[node] = (node as IFilesystemNode).GetModifiedTimestamp();
        }

        /// <summary>
        /// Read a nodes cached last modified timestamp.
        /// </summary>
        /// <param name="node">IContentNode</param>
        /// <returns>DateTime object, DateTime.MinValue if node not cached.</returns>
        public DateTime ReadNodeModifiedTimeEntry(IContentNode node)
        {
            // DateTime.MinValue marks a missing entry; a genuinely cached MinValue timestamp
            // cannot be told apart without HasNodeModifiedTimeEntry.
            if (!HasNodeModifiedTimeEntry(node))
                return (DateTime.MinValue);

            return (m_NodeModifiedCacheTable[node]);
        }

        /// <summary>
        /// Query whether a content nodes modified timestamp is cached.
        /// </summary>
        /// <param name="node">IContentNode</param>
        /// <returns>True iff present in cache.</returns>
        public bool HasNodeModifiedTimeEntry(IContentNode node)
        {
            return (m_NodeModifiedCacheTable.ContainsKey(node));
        }
        #endregion // IContentNode Modified Time Cache

        #region Public Methods
        /// <summary>
        /// Clear all cached entries.
        /// </summary>
        public void Clear()
        {
            m_ProcessBuildTable.Clear();
            m_NodeModifiedCacheTable.Clear();
        }

        /// <summary>
        /// Clear all cached node modified time entries.
        /// </summary>
        public void ClearNodeModifiedTimeEntries()
        {
            // Process build results are kept, so a later build decision may rest on timestamps
            // that were refreshed after it was cached.
            m_NodeModifiedCacheTable.Clear();
        }

        #endregion // Public Methods

        #region Private Data Members
        /// <summary>
        /// Process build result cache table.
        /// </summary>
        private IDictionary<IProcess, bool> m_ProcessBuildTable;

        /// <summary>
        /// Node last modified timestamp cache table.
        /// </summary>
        private IDictionary<IContentNode, DateTime> m_NodeModifiedCacheTable;
        #endregion // Private Data Members
    }

} // LORVIVIO.Pipeline.Engine.Caching namespace
