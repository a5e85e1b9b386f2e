using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// The loaded-stat bookkeeping and request plumbing that StreamableAssetBase and
    /// StreamableAssetContainerBase share.
    /// </summary>
    internal sealed class StreamableStatTracker
    {
        #region Member Data
        private readonly ISet<StreamableStat> m_loadedStats = new HashSet<StreamableStat>();
        private readonly object m_lock = new object();

        #endregion // Member Data

        #region Methods
        internal bool IsStatLoaded(StreamableStat stat)
        {
            lock (m_lock)
            {
                return m_loadedStats.Contains(stat);
            }
        }

        internal bool AreStatsLoaded(IEnumerable<StreamableStat> stats)
        {
            return stats.All(this.IsStatLoaded);
        }

        internal void SetStatLoaded(StreamableStat stat, bool loaded)
        {
            lock (m_lock)
            {
                if (loaded)
                    m_loadedStats.Add(stat);
                else
                    m_loadedStats.Remove(stat);
            }
        }

        /// <summary>
        /// Default RequestStatistics: hands the stats not yet loaded to the object's loader, on a
        /// worker task when async.
        /// </summary>
        internal void DefaultRequest(IEnumerable<StreamableStat> statsToLoad, bool async, Action<IEnumerable<StreamableStat>> load)
        {
            List<StreamableStat> required = statsToLoad.Where(stat => !this.IsStatLoaded(stat)).ToList();
            if (required.Count == 0)
                return;

            Action run = () => load(required);

            if (async)
                Task.Factory.StartNew(run);
            else
                run();
        }
        #endregion // Methods
    } // StreamableStatTracker
} // LORVIVIO.Model.Common namespace
