using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the cash purchase report, over a required date range.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CashPurchaseParams : HistoricalTelemetryParams
    {
        #region Properties
        /// <summary>
        /// Start of the date range.
        /// </summary>
        [DataMember]
        public new DateTime StartDate { get; set; }

        /// <summary>
        /// End of the date range.
        /// </summary>
        [DataMember]
        public new DateTime EndDate { get; set; }

        /// <summary>
        /// In-game amounts of the cash packs on sale; purchases of other amounts count as invalid.
        /// </summary>
        [DataMember]
        public List<uint> ValidAmounts { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public CashPurchaseParams()
        {
            ValidAmounts = new List<uint>();
        }
        #endregion // Constructor(s)
    } // CashPurchaseParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
