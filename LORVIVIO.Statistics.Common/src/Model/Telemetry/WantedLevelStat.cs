using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Telemetry statistic for one wanted level: how often it was reached and by how many gamers.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class WantedLevelStat
    {
        #region Properties
        /// <summary>
        /// The wanted level.
        /// </summary>
        [DataMember]
        public UInt32 Level { get; set; }

        /// <summary>
        /// Number of times the level was reached.
        /// </summary>
        [DataMember]
        public UInt64 TimesAchieved { get; set; }

        /// <summary>
        /// Number of gamers that reached the level.
        /// </summary>
        [DataMember]
        public UInt32 UniqueGamers { get; set; }
        #endregion // Properties
    } // WantedLevelStat
} // LORVIVIO.Statistics.Common.Model.Telemetry
