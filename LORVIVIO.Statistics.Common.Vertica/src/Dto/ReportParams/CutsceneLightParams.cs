using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the cutscene lights report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CutsceneLightParams
    {
        #region Properties
        /// <summary>
        /// Version number of the build.
        /// </summary>
        [DataMember]
        public uint Build { get; set; }

        /// <summary>
        /// Platform whose telemetry is reported on.
        /// </summary>
        [DataMember]
        public TELLAVOPlatform Platform { get; set; }

        /// <summary>
        /// Whether the cutscene's camera must be approved; null for either.
        /// </summary>
        [DataMember]
        public bool? CameraApproved { get; set; }

        /// <summary>
        /// Whether depth of field must be active; null for either.
        /// </summary>
        [DataMember]
        public bool? DepthOfFieldActive { get; set; }

        /// <summary>
        /// Whether the cutscene's lighting must be approved; null for either.
        /// </summary>
        [DataMember]
        public bool? LightingApproved { get; set; }
        #endregion // Properties
    } // CutsceneLightParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
