/*
 * One DateTime range of money flow, with separate unsigned in and out totals for freemode and for
 * the bank.
 */
using System;
using LORVIVIO.Base.Collections;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
	[DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class HistoricalTransactionStat : Range<DateTime>
    {
        /// <summary>
        /// Each total is a UInt64, so the class cannot hold a negative net figure; it stores only
        /// the four raw totals.
        /// </summary>
        [DataMember]
        public UInt64 FreemodeIn
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 FreemodeOut
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 BankIn
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 BankOut
        {
            get;
            set;
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
