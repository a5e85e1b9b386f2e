using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    /// <summary>
    /// Thread timing history per thread; threads are kept sorted by name.
    /// </summary>
    [DataContract]
    [Serializable]
    public class HistoricalThreadResults
    {
        #region Properties
        /// <summary>
        /// Historical results keyed by thread name.
        /// </summary>
        [DataMember]
        public IDictionary<string, HistoricalResults> Results { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalThreadResults()
        {
            this.Results = new SortedDictionary<string, HistoricalResults>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, ThreadResult result)
        {
            if (!Results.ContainsKey(result.Name))
            {
                Results[result.Name] = new HistoricalResults();
            }
            Results[result.Name].AddResult(context, result.Average, result.StandardDeviation);
        }
        #endregion // Controller Methods
    } // HistoricalThreadResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
