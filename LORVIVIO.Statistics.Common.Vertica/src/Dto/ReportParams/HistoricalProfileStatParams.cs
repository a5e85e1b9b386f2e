using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the historical profile stat report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HistoricalProfileStatParams : ProfileStatParams
    {
        #region Properties
        /// <summary>
        /// Names of the profile stats.
        /// </summary>
        [DataMember]
        public List<String> StatNames { get; set; }

        /// <summary>
        /// Minutes between two samples.
        /// </summary>
        [DataMember]
        public uint SampleIntervalMinutes { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public HistoricalProfileStatParams()
        {
            StatNames = new List<String>();
        }
        #endregion // Constructor(s)
    } // HistoricalProfileStatParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
