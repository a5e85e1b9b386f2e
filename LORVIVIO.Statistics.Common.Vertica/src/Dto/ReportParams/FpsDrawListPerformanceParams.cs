using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the frame rate heatmap report of one draw list.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FpsDrawListPerformanceParams : FpsPerformanceParams
    {
        #region Properties
        /// <summary>
        /// Hash of the draw list's name.
        /// </summary>
        [DataMember]
        public uint DrawList { get; set; }
        #endregion // Properties
    } // FpsDrawListPerformanceParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
