using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the clip usage report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClipUsageParams
    {
        #region Properties
        /// <summary>
        /// Build versions the telemetry must come from; empty for all builds.
        /// </summary>
        [DataMember]
        public List<uint> Builds { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public ClipUsageParams()
        {
            Builds = new List<uint>();
        }
        #endregion // Constructor(s)
    } // ClipUsageParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
