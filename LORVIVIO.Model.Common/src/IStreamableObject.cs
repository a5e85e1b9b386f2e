using System.Collections.Generic;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// An object whose statistics are loaded on request.
    /// </summary>
    public interface IStreamableObject
    {
        /// <summary>
        /// Loads every stat the object's properties hold.
        /// </summary>
        void LoadAllStats();

        /// <summary>
        /// Loads the given stats before returning.
        /// </summary>
        void LoadStats(IEnumerable<StreamableStat> statsToLoad);

        /// <summary>
        /// Requests every stat the object's properties hold.
        /// </summary>
        void RequestAllStatistics(bool async = false);

        /// <summary>
        /// Requests the given stats; listeners hear of the values through property change
        /// notification.
        /// </summary>
        void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async);

        /// <summary>
        /// Whether the stat has been loaded.
        /// </summary>
        bool IsStatLoaded(StreamableStat stat);

        /// <summary>
        /// Whether every given stat has been loaded (true for none).
        /// </summary>
        bool AreStatsLoaded(IEnumerable<StreamableStat> stats);
    } // IStreamableObject
} // LORVIVIO.Model.Common namespace
