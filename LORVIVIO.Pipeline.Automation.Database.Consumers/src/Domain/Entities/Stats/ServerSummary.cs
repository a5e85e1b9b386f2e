using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats
{
    /// <summary>
    /// Job counts of a server: in total and by job state.
    /// </summary>
    [DataContract]
    public class ServerSummary
    {
        #region Properties
        /// <summary>
        /// Server name.
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public int TotalJobs { get; set; }

        /// <summary>
        /// Number of jobs in each state.
        /// </summary>
        [DataMember]
        public IDictionary<String, int> JobStateTotals { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ServerSummary()
        {
            this.JobStateTotals = new Dictionary<String, int>();
        }
        #endregion // Constructor(s)

        #region Object Overrides
        /// <summary>
        /// "name: N jobs (State: n, ...)", states in name order.
        /// </summary>
        public override String ToString()
        {
            IEnumerable<String> states = (this.JobStateTotals ?? new Dictionary<String, int>())
                .OrderBy(s => s.Key, StringComparer.Ordinal)
                .Select(s => String.Format("{0}: {1}", s.Key, s.Value));
            return String.Format("{0}: {1} jobs ({2})", this.Name, this.TotalJobs, String.Join(", ", states));
        }
        #endregion // Object Overrides
    } // ServerSummary
} // LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats
