/*
 * Aggregates freemode statistics for one match type, which serves as the key: summed time, play
 * counts, gamer counts and XP. It also holds a list of individual match variants and a list of
 * breakdowns. Variants is typed by the abstract match base, so it can hold any subclass, such as
 * mini-game or race entries.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Extensions;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FreemodeMatchTypeStat
    {
        #region Properties

        // Key
        [DataMember]
        public MatchType MatchType
        {
            get;
            set;
        }

        // Data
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
        public ulong UniqueGamers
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

        [DataMember]
        public decimal TotalXP
        {
            get;
            set;
        }

        [DataMember]
        public List<FreemodeMatchStatBase> Variants
        {
            get;
            set;
        }

        [DataMember]
        public List<FreemodeMatchTypeBreakdown> Breakdowns
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Both lists start empty, so code that builds a stat can add to them without a null check.
        /// </summary>
        public FreemodeMatchTypeStat()
        {
            this.Variants = new List<FreemodeMatchStatBase>();
            this.Breakdowns = new List<FreemodeMatchTypeBreakdown>();
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
