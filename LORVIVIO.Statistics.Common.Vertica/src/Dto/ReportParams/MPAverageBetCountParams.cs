using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the multiplayer average bet report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MPAverageBetCountParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Width of the bet size buckets.
        /// </summary>
        [DataMember]
        public double BucketSize { get; set; }
        #endregion // Properties
    } // MPAverageBetCountParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
