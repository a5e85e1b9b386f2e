using System;
using System.Collections.Generic;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Base class for asset containers whose statistics are loaded on request. LoadStats is a
    /// synchronous request; a request hands the stats not yet loaded to LoadStatsInternal.
    /// Derived classes override LoadStatsInternal (load the stats themselves) or RequestStatistics
    /// (hand the request on), and mark each stat loaded as its property is set.
    /// </summary>
    public abstract class StreamableAssetContainerBase : AssetContainerBase, IStreamableObject
    {
        #region Member Data
        private readonly StreamableStatTracker m_stats = new StreamableStatTracker();
        #endregion // Member Data

        #region Constructor(s)
        public StreamableAssetContainerBase()
            : base()
        {
        }

        public StreamableAssetContainerBase(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)

        #region IStreamableObject Implementation
        /// <summary>
        /// Loads every stat the object's properties hold.
        /// </summary>
        public void LoadAllStats()
        {
            this.LoadStats(StreamableStatUtils.GetValuesAssignedToProperties(this.GetType()));
        }

        /// <summary>
        /// Loads the given stats before returning: a synchronous request.
        /// </summary>
        public virtual void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            this.RequestStatistics(statsToLoad, false);
        }

        /// <summary>
        /// Requests every stat the object's properties hold.
        /// </summary>
        public void RequestAllStatistics(bool async = false)
        {
            this.RequestStatistics(StreamableStatUtils.GetValuesAssignedToProperties(this.GetType()), async);
        }

        /// <summary>
        /// Requests the given stats; by default hands those not yet loaded to LoadStatsInternal,
        /// on a worker task when async.
        /// </summary>
        public virtual void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            m_stats.DefaultRequest(statsToLoad, async, this.LoadStatsInternal);
        }

        public bool IsStatLoaded(StreamableStat stat)
        {
            return m_stats.IsStatLoaded(stat);
        }

        public bool AreStatsLoaded(IEnumerable<StreamableStat> stats)
        {
            return m_stats.AreStatsLoaded(stats);
        }
        #endregion // IStreamableObject Implementation

        #region Protected Methods
        /// <summary>
        /// Loads stats that are not yet loaded; the base loads nothing.
        /// </summary>
        protected virtual void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
        {
        }

        /// <summary>
        /// Marks a stat loaded (or not loaded).
        /// </summary>
        protected void SetStatLodaded(StreamableStat stat, bool loaded)
        {
            m_stats.SetStatLoaded(stat, loaded);
        }
        #endregion // Protected Methods
    } // StreamableAssetContainerBase
} // LORVIVIO.Model.Common namespace
