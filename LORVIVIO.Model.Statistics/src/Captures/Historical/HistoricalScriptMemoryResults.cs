/*
 * Stores one script memory result per build or changelist context for a single zone, ordered by
 * context.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    [DataContract]
    public class HistoricalScriptMemoryResults
    {
        #region Properties
        [DataMember]
        public string ZoneName { get; private set; }

        [DataMember]
        public IDictionary<object, ScriptMemResult> Results { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalScriptMemoryResults(String zone)
        {
            this.ZoneName = zone;
            this.Results = new SortedDictionary<object, ScriptMemResult>();
        }
        #endregion // // Constructor
    
        #region Controller Methods
        public void AddResult(object context, ScriptMemResult result)
        {
            // Add allows only one result per context and throws ArgumentException on a repeated
            // context. Contexts must also be comparable with one another to serve as sorted keys.
            this.Results.Add(context, result);
        }
        #endregion // Controller Methods
    } // HistoricalScriptMemoryResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
