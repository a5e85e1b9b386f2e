using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Report.ReportDto
{
    /// <summary>
    /// Deaths in one mission, as the mission deaths report returns them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerMissionDeathStat
    {
        #region Properties
        /// <summary>
        /// Name of the mission; the report returns the name the telemetry holds, which is then
        /// swapped for the mission's own name.
        /// </summary>
        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// Id of the mission, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String MissionId { get; set; }
        #endregion // Properties
    } // PerMissionDeathStat
} // LORVIVIO.Statistics.Common.Vertica.Report.ReportDto namespace
