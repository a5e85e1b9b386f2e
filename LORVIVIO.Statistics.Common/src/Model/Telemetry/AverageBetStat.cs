using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Bets of one bet size bucket: how many were made, how much was bet and won, and by how many gamers.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class AverageBetStat
    {
        #region Properties
        /// <summary>
        /// Smallest bet of the bucket.
        /// </summary>
        [DataMember]
        public Double BucketMin { get; set; }

        /// <summary>
        /// Bet size at which the next bucket starts.
        /// </summary>
        [DataMember]
        public Double BucketMax { get; set; }

        /// <summary>
        /// Number of gamers that bet.
        /// </summary>
        [DataMember]
        public UInt64 GamerCount { get; set; }

        /// <summary>
        /// Total amount bet.
        /// </summary>
        [DataMember]
        public Decimal TotalAmountBet { get; set; }

        /// <summary>
        /// Number of bets made.
        /// </summary>
        [DataMember]
        public Decimal TotalBetsMade { get; set; }

        /// <summary>
        /// Amount bet on winning bets.
        /// </summary>
        [DataMember]
        public Decimal WinningAmountBet { get; set; }

        /// <summary>
        /// Number of winning bets.
        /// </summary>
        [DataMember]
        public Decimal WinningBetsMade { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="AverageBetStat"/> class.
        /// </summary>
        public AverageBetStat()
        {
        }

        /// <summary>
        /// Starts an empty bucket that spans bucketMin to bucketMin+bucketSize.
        /// </summary>
        public AverageBetStat(Double bucketMin, Double bucketSize)
        {
            BucketMin = bucketMin;
            BucketMax = bucketMin + bucketSize;
        }
        #endregion // Constructor(s)
    } // AverageBetStat
} // LORVIVIO.Statistics.Common.Model.Telemetry
