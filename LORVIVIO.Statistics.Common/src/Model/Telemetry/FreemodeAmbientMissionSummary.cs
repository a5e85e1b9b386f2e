/*
 * Counts how often one named ambient freemode mission was performed and by how many distinct
 * gamers, as a plain serializable report row.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FreemodeAmbientMissionSummary
    {
        /// <summary>
        /// Name is the only identifying field; the row has no other key.
        /// </summary>
        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public int TimesPerformed
        {
            get;
            set;
        }

        [DataMember]
        public int NumUniqueGamersPerformed
        {
            get;
            set;
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
