using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the physics shape test cost heatmap report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PhysicsShapeCostParams : PerformanceParams
    {
        #region Properties
        /// <summary>
        /// Hash of the level the telemetry came from.
        /// </summary>
        [DataMember]
        public uint Level { get; set; }

        /// <summary>
        /// Size of the map cells the samples are grouped into.
        /// </summary>
        [DataMember]
        public uint Resolution { get; set; }
        #endregion // Properties
    } // PhysicsShapeCostParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
