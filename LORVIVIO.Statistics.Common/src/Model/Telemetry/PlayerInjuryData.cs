using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Number of deathmatch injuries at one map position.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PlayerInjuryData
    {
        #region Properties
        /// <summary>
        /// Number of injuries at the position.
        /// </summary>
        [DataMember]
        public UInt64 Occurrences { get; set; }

        /// <summary>
        /// X coordinate of the map block.
        /// </summary>
        [DataMember]
        public Double X { get; set; }

        /// <summary>
        /// Y coordinate of the map block.
        /// </summary>
        [DataMember]
        public Double Y { get; set; }
        #endregion // Properties
    } // PlayerInjuryData
} // LORVIVIO.Statistics.Common.Model.Telemetry
