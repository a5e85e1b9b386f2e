using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the aggregate profile stat report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AggregateProfileStatParams : ProfileStatParams
    {
        #region Properties
        /// <summary>
        /// Names of the profile stats.
        /// </summary>
        [DataMember]
        public List<String> StatNames { get; set; }

        /// <summary>
        /// Function that aggregates the values: SUM, MIN, MAX or AVG.
        /// </summary>
        [DataMember]
        public String AggregateFunction { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public AggregateProfileStatParams()
        {
            StatNames = new List<String>();
        }
        #endregion // Constructor(s)
    } // AggregateProfileStatParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
