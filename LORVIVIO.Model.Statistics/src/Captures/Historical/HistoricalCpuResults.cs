using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    /// <summary>
    /// CPU metric history grouped by CPU set; sets are kept sorted by name.
    /// </summary>
    [DataContract]
    [Serializable]
    public class HistoricalCpuResults
    {
        #region Properties
        /// <summary>
        /// Historical results keyed by set name.
        /// </summary>
        [DataMember]
        public IDictionary<string, HistoricalCpuSetResult> PerSetResults { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalCpuResults()
        {
            this.PerSetResults = new SortedDictionary<string, HistoricalCpuSetResult>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, CpuResult result)
        {
            if (!PerSetResults.ContainsKey(result.Set))
            {
                PerSetResults[result.Set] = new HistoricalCpuSetResult(result.Set);
            }
            PerSetResults[result.Set].AddResult(context, result);
        }
        #endregion // Controller Methods
    } // HistoricalCpuResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
