using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// The cash pack purchases over time, one entry per in-game amount, and the share of all
    /// purchases that those valid purchases make up.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class CashPurchaseData
    {
        #region Properties
        /// <summary>
        /// The purchases of each cash pack.
        /// </summary>
        [DataMember]
        public List<HistoricalCashPurchaseStats> CashPackData { get; set; }

        /// <summary>
        /// The share of all purchases that the valid purchases make up.
        /// </summary>
        [DataMember]
        public double TotalPercentage { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public CashPurchaseData()
        {
            this.CashPackData = new List<HistoricalCashPurchaseStats>();
        }
        #endregion // Constructor(s)
    } // CashPurchaseData
} // LORVIVIO.Statistics.Common.Model.Telemetry namespace
