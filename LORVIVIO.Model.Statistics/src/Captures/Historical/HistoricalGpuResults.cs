using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    /// <summary>
    /// GPU time history per draw list; draw lists are kept sorted by name.
    /// </summary>
    [DataContract]
    [Serializable]
    public class HistoricalGpuResults
    {
        #region Properties
        /// <summary>
        /// Historical results keyed by draw list name.
        /// </summary>
        [DataMember]
        public IDictionary<string, HistoricalResults> PerDrawListResults { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalGpuResults()
        {
            this.PerDrawListResults = new SortedDictionary<string, HistoricalResults>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// A GPU result is a single time with no deviation, so each entry adds a deviation of 0.
        /// </summary>
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, GpuResult result)
        {
            if (!PerDrawListResults.ContainsKey(result.Name))
            {
                PerDrawListResults[result.Name] = new HistoricalResults();
            }
            PerDrawListResults[result.Name].AddResult(context, result.Time, 0.0);
        }
        #endregion // Controller Methods
    } // HistoricalGpuResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
