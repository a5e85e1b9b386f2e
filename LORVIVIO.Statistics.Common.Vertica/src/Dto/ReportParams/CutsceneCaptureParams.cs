using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the cutscene capture report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CutsceneCaptureParams
    {
        #region Properties
        /// <summary>
        /// Platform whose captures are reported on.
        /// </summary>
        [DataMember]
        public TELLAVOPlatform Platform { get; set; }

        /// <summary>
        /// Hash of the zone's name.
        /// </summary>
        [DataMember]
        public uint ZoneHash { get; set; }
        #endregion // Properties
    } // CutsceneCaptureParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
