/*
 * Per-participant mission results for a report. The top-level container holds a list of
 * participants and a separate list of basic mission metadata. Each participant has a name and one
 * entry per mission, identified by a public content id, that counts how often the mission was
 * performed, passed, failed or ended as over. Both classes that own lists create them empty in
 * their constructors.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Model.UGC;
using System.Collections.Generic;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Online
{
    [DataContract]
    [Serializable]
    public class MissionParticipantStat
    {
        [DataMember]
        public String Name
        {
            get;
            set;
        }
        [DataMember]
        public IList<MissionParticipantMissionStat> MissionResultStats
        {
            get;
            set;
        }
        
        public MissionParticipantStat()
        {
            this.MissionResultStats = new List<MissionParticipantMissionStat>();
        }
    }
    [DataContract]
    [Serializable]
    public class MissionParticipantMissionStat
    {
        [DataMember]
        public string PublicContentId
        {
            get;
            set;
        }

        [DataMember]
        public ulong TimesPerformed
        {
            get;
            set;
        }
        
        [DataMember]
        public ulong TimesPassed
        {
            get;
            set;
        }

        [DataMember]
        public ulong TimesFailed
        {
            get;
            set;
        }

        /// <summary>
        /// The four counters are set independently; the class does not require passed, failed and
        /// over to add up to TimesPerformed.
        /// </summary>
        [DataMember]
        public ulong TimesOver
        {
            get;
            set;
        }
    }

    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MissionParticipantStats
    {
        [DataMember]
        public IList<MissionParticipantStat> ParticipantStats
        {
            get;
            set;
        }

        [DataMember]
        public IList<BasicMissionMetadata> MissionData
        {
            get;
            set;
        }

        /// <summary>
        /// The container keeps no link between MissionData and ParticipantStats; the two lists are
        /// filled separately.
        /// </summary>
        public MissionParticipantStats()
        {
            this.MissionData = new List<BasicMissionMetadata>();
            this.ParticipantStats = new List<MissionParticipantStat>();
        }
    }
}
