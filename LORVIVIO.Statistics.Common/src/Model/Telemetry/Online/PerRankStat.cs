/*
 * Two report rows. The first gives per-rank playing time and cash earned, each as an average,
 * minimum and maximum over a sample. The second gives the average duration per weather type over a
 * sample, and it can be filled from a TimeSpan through a set-only surrogate that stores seconds.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Online
{
    /// <summary>
    /// Telemetry statistic for earnings and session duration per rank
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PerRankStat
    {
        #region Properties

        [DataMember]
        public UInt32 Rank
        {
            get;
            set;
        }

        /// <summary>
        /// Minimum, average and maximum are separate fields; the class does not order or check
        /// them.
        /// </summary>
        [DataMember]
        public Double AvgPlayingTime
        {
            get;
            set;
        }

        [DataMember]
        public Double MinPlayingTime
        {
            get;
            set;
        }

        [DataMember]
        public Double MaxPlayingTime
        {
            get;
            set;
        }

        [DataMember]
        public Decimal AvgCashEarned
        {
            get;
            set;
        }


        [DataMember]
        public Decimal MinCashEarned
        {
            get;
            set;
        }


        [DataMember]
        public Decimal MaxCashEarned
        {
            get;
            set;
        }


        /// <summary>
        /// A Decimal here, while WeatherStat's SampleSize is a UInt64.
        /// </summary>
        [DataMember]
        public Decimal SampleSize
        {
            get;
            set;
        }

        #endregion
    }

    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class WeatherStat
    {
        #region Properties

        [DataMember]
        public WeatherType Type
        {
            get;
            set;
        }

        [DataMember]
        public Double AvgDuration
        {
            get;
            set;
        }

        /// <summary>
        /// Converts to total seconds including fractions, so 2 minutes 30.5 seconds gives 150.5.
        /// Only that double is kept and serialized.
        /// </summary>
        public TimeSpan AvgDurationSurrogate
        {
            set
            {
                this.AvgDuration = value.TotalSeconds;
            }
        }

        [DataMember]
        public UInt64 SampleSize
        {
            get;
            set;
        }

        #endregion
    }
}
