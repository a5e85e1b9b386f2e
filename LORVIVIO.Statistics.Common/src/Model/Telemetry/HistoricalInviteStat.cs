/*
 * One DateTime range of invite activity, holding a gamer count and two invite totals,
 * InvitesReceived and NPCInvitesReceived, as separate unsigned counters.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class HistoricalInviteStat : Range<DateTime>
    {
        #region Properties
        [DataMember]
        public UInt64 GamerCount
        {
            get;
            set;
        }
        [DataMember]
        public UInt64 InvitesReceived
        {
            get;
            set;
        }
        /// <summary>
        /// The class does not relate this total to InvitesReceived; each is set on its own.
        /// </summary>
        [DataMember]
        public UInt64 NPCInvitesReceived
        {
            get;
            set;
        }
        #endregion Properties
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
