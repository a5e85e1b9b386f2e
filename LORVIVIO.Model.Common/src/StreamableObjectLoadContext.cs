using System;
using System.Collections.Generic;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// The state a stat loading task runs with: the objects to load stats for and the stats
    /// requested for them.
    /// </summary>
    public class StreamableObjectLoadContext
    {
        #region Properties
        /// <summary>
        /// The objects whose stats are loaded.
        /// </summary>
        public IList<IStreamableObject> Objects { get; set; }

        /// <summary>
        /// The stats to load on each object.
        /// </summary>
        public IList<StreamableStat> Stats { get; set; }
        #endregion // Properties
    } // StreamableObjectLoadContext
} // LORVIVIO.Model.Common namespace
