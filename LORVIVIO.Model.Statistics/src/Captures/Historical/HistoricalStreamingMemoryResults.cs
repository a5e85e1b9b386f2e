/*
 * Groups streaming memory results for one zone first by build or changelist context and then by
 * module name, both in sorted order, so all modules' figures for a given build can be read
 * together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    [DataContract]
    public class HistoricalStreamingMemoryResults
    {
        #region Properties
        [DataMember]
        public String ZoneName { get; private set; }

        [DataMember]
        public IDictionary<object, IDictionary<string, StreamingMemoryResult>> Results { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalStreamingMemoryResults(String zone)
        {
            this.ZoneName = zone;
            this.Results = new SortedDictionary<object, IDictionary<string, StreamingMemoryResult>>();
        }
        #endregion // // Constructor
    
        #region Controller Methods
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, StreamingMemoryResult result)
        {
            // Creates the per-context module map on first use. A second result for the same
            // ModuleName within one context overwrites the first rather than throwing.
            if (!this.Results.ContainsKey(context))
                this.Results[context] = new SortedDictionary<string, StreamingMemoryResult>();
            this.Results[context][result.ModuleName] = result;
        }
        #endregion // Controller Methods
    } // HistoricalStreamingMemoryResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
