/*
 * Groups memory results for one zone by build or changelist context, then by result name, with
 * both levels sorted.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    [DataContract]
    public class HistoricalMemoryResults
    {
        #region Properties
        [DataMember]
        public String ZoneName { get; private set; }

        [DataMember]
        public IDictionary<object, IDictionary<string, MemoryResult>> Results { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalMemoryResults(String zone)
        {
            this.ZoneName = zone;
            this.Results = new SortedDictionary<object, IDictionary<string, MemoryResult>>();
        }
        #endregion // // Constructor
    
        #region Controller Methods
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, MemoryResult result)
        {
            // The inner dictionary is created on the first result for a context. A later result
            // with the same Name in that context replaces the earlier one, so two results named
            // "heap" for context 100 leave only the second.
            if (!this.Results.ContainsKey(context))
                this.Results[context] = new SortedDictionary<string, MemoryResult>();
            this.Results[context][result.Name] = result;
        }
        #endregion // Controller Methods
    } // HistoricalMemoryResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
