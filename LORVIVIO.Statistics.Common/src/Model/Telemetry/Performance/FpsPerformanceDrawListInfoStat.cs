using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Entity counts of one draw list in one map cell.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FpsPerformanceDrawListInfoStat
    {
        #region Properties
        /// <summary>
        /// X coordinate of the cell.
        /// </summary>
        [DataMember]
        public Double X { get; set; }

        /// <summary>
        /// Y coordinate of the cell.
        /// </summary>
        [DataMember]
        public Double Y { get; set; }

        /// <summary>
        /// Number of samples in the cell.
        /// </summary>
        [DataMember]
        public Int32 SampleSize { get; set; }

        /// <summary>
        /// Lowest entity count.
        /// </summary>
        [DataMember]
        public Double MinEntityCount { get; set; }

        /// <summary>
        /// Average entity count.
        /// </summary>
        [DataMember]
        public Single AvgEntityCount { get; set; }

        /// <summary>
        /// Highest entity count.
        /// </summary>
        [DataMember]
        public Double MaxEntityCount { get; set; }
        #endregion // Properties
    } // FpsPerformanceDrawListInfoStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
