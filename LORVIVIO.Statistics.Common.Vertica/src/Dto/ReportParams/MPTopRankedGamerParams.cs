using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the top ranked multiplayer gamers report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MPTopRankedGamerParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Number of gamers to return.
        /// </summary>
        [DataMember]
        public uint Count { get; set; }

        /// <summary>
        /// Number of top gamers to skip.
        /// </summary>
        [DataMember]
        public uint Offset { get; set; }

        /// <summary>
        /// Experience a gamer must stay under to be listed.
        /// </summary>
        [DataMember]
        public uint UpperXPLimit { get; set; }
        #endregion // Properties
    } // MPTopRankedGamerParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
