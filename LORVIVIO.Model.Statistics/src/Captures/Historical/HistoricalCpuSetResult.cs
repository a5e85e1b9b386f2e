/*
 * Collects the history of every metric in one CPU set, keeping one HistoricalResults per metric
 * name in name order. Each AddResult call sends a CpuResult's average and standard deviation into
 * that metric's series under the given build or changelist context. The series is created the
 * first time a name is seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    [DataContract]
    [Serializable]
    public class HistoricalCpuSetResult
    {
        #region Properties
        [DataMember]
        public String SetName { get; set; }

        /// <summary>
        /// Historical results keyed by metric name.
        /// </summary>
        [DataMember]
        public IDictionary<string, HistoricalResults> PerMetricResults { get; private set; }
        #endregion

        #region Constructors
        public HistoricalCpuSetResult(String setName)
        {
            this.SetName = setName;
            PerMetricResults = new SortedDictionary<string, HistoricalResults>();
        }
        #endregion // // Constructors

        #region Controller Methods
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, CpuResult result)
        {
            // A null Name cannot be a SortedDictionary key and throws here. A repeat of the same
            // name and context is ignored by HistoricalResults.AddResult.
            if (!PerMetricResults.ContainsKey(result.Name))
            {
                PerMetricResults[result.Name] = new HistoricalResults();
            }
            PerMetricResults[result.Name].AddResult(context, result.Average, result.StandardDeviation);
        }
        #endregion // Controller Methods
    } // HistoricalCpuSetResult
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
