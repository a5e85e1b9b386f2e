/*
 * One row of a per-match-type breakdown. The base class supplies Name, which its surrogates can
 * set, and the unique-gamer count; this subclass adds time played, play count and total gamers.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FreemodeMatchTypeBreakdownItem : FreemodeMatchTypeBreakdownItemBase
    {
        [DataMember]
        public ulong TimeSpentPlaying
        {
            get;
            set;
        }

        [DataMember]
        public ulong TimesPlayed
        {
            get;
            set;
        }

        [DataMember]
        public ulong TotalGamers
        {
            get;
            set;
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
