using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Cost of the physics shape tests in one map cell.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PhysicsShapeTestStat
    {
        #region Properties
        /// <summary>
        /// X coordinate of the cell.
        /// </summary>
        [DataMember]
        public Single X { get; set; }

        /// <summary>
        /// Y coordinate of the cell.
        /// </summary>
        [DataMember]
        public Single Y { get; set; }

        /// <summary>
        /// Number of samples in the cell.
        /// </summary>
        [DataMember]
        public Int32 SampleSize { get; set; }

        /// <summary>
        /// Lowest cost.
        /// </summary>
        [DataMember]
        public Single Min { get; set; }

        /// <summary>
        /// Average cost.
        /// </summary>
        [DataMember]
        public Single Avg { get; set; }

        /// <summary>
        /// Highest cost.
        /// </summary>
        [DataMember]
        public Single Max { get; set; }
        #endregion // Properties
    } // PhysicsShapeTestStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
