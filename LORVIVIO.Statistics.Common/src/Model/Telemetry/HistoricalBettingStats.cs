/*
 * Betting report data: a list of per-interval betting figures, plus a list of rake entries that
 * pair a float with an unsigned count. Each interval entry derives from a DateTime range and sorts
 * by its start interval. Its winnings figure is computed from the stored amounts, not stored.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class HistoricalBettingStats
    {
        [DataMember]
        public IList<HistoricalBettingStat> Values
        {
            get;
            set;
        }

        [DataMember]
        public IList<KeyValueStat<float, ulong>> Rakes
        {
            get;
            set;
        }

        /// <summary>
        /// Both lists start empty, so a report object can be filled without null checks.
        /// </summary>
        public HistoricalBettingStats()
        {
            this.Values = new List<HistoricalBettingStat>();
            this.Rakes = new List<KeyValueStat<float, ulong>>();
        }
    }

    [DataContract]
    [Serializable]
    public class HistoricalBettingStat : Range<DateTime>, IComparable<HistoricalBettingStat>
    {
        #region Properties

        /// <summary>
        /// Start of the interval, as the betting reports select it; the intervals sort by it.
        /// </summary>
        [DataMember]
        public DateTime StartInterval
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 BetsMade
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 BetsThatWon
        {
            get;
            set;
        }

        [DataMember]
        public Decimal AmountBet
        {
            get;
            set;
        }

        [DataMember]
        public Decimal AmountWon
        {
            get;
            set;
        }

        [DataMember]
        public Decimal SolvitraCommission
        {
            get;
            set;
        }

        /// <summary>
        /// Computed on each read as AmountBet minus AmountWon: 1000 bet and 800 won gives 200,
        /// while 500 bet and 700 won gives -200. It has no DataMember, so it is not part of the
        /// data contract.
        /// </summary>
        public Decimal SolvitraWinnings
        {
            get
            {
                return this.AmountBet - this.AmountWon;
            }
        }

        #endregion Properties

        /// <summary>
        /// Ordering uses only StartInterval, so two entries with the same start compare equal
        /// whatever their other values. List.Sort relies on this to put intervals in time order.
        /// </summary>
        public int CompareTo(HistoricalBettingStat other)
        {
            return this.StartInterval.CompareTo(other.StartInterval);
        }
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry
