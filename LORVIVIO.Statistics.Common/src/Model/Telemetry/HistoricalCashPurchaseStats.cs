/*
 * Purchase history for one cash pack: its name and in-game amount, plus a list of entries that
 * each count purchases and unique gamers. Each entry inherits its time span from a DateTime range
 * base, so the list forms a time series for that one pack.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    public class HistoricalCashPurchaseStats
    {
        #region Properties

        [DataMember]
        public String CashPackName
        {
            get;
            set;
        }

        [DataMember]
        public UInt32 InGameAmount
        {
            get;
            set;
        }

        [DataMember]
        public IList<HistoricalCashPurchaseStat> Stats
        {
            get;
            set;
        }

        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// The list starts empty, so entries can be added right after construction.
        /// </summary>
        public HistoricalCashPurchaseStats()
        {
            this.Stats = new List<HistoricalCashPurchaseStat>();
        }

        #endregion // Constructor(s)
    }

    [DataContract]
    [Serializable]
    public class HistoricalCashPurchaseStat : Range<DateTime>
    {
        #region Properties

        [DataMember]
        public UInt64 TimesPurchased
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 UniqueGamers
        {
            get;
            set;
        }

        #endregion Properties
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry
