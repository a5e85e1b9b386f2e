using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Telemetry statistic for one single player cheat: how often it was used and by how many gamers.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class CheatStat
    {
        #region Properties
        /// <summary>
        /// Name of the cheat.
        /// </summary>
        [DataMember]
        public String CheatName { get; set; }

        /// <summary>
        /// Number of times the cheat was used.
        /// </summary>
        [DataMember]
        public UInt32 TimesUsed { get; set; }

        /// <summary>
        /// Number of gamers that used the cheat.
        /// </summary>
        [DataMember]
        public UInt32 UniqueGamers { get; set; }
        #endregion // Properties
    } // CheatStat
} // LORVIVIO.Statistics.Common.Model.Telemetry
