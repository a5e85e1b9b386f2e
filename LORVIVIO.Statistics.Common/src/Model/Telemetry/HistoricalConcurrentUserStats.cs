/*
 * Concurrent-user history: a list of DateTime-range entries, each holding one user count for its
 * range. A single overall unique-gamer total is kept beside the list.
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
    public class HistoricalConcurrentUserStats
    {
        /// <summary>
        /// A signed 64-bit total, while each range's Value is unsigned.
        /// </summary>
        [DataMember]
        public Int64 UniqueGamers
        {
            get;
            set;
        }

        [DataMember]
        public IList<ConcurrentUserStat> Stats
        {
            get;
            set;
        }

        /// <summary>
        /// Only the list is initialised; UniqueGamers starts at zero.
        /// </summary>
        public HistoricalConcurrentUserStats()
        {
            this.Stats = new List<ConcurrentUserStat>();
        }
    }

    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class ConcurrentUserStat : Range<DateTime>
    {
        #region Properties

        [DataMember]
        public UInt64 Value
        {
            get;
            set;
        }

        #endregion Properties
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
