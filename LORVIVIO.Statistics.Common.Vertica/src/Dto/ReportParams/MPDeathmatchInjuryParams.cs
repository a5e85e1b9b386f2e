using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the deathmatch player injury report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MPDeathmatchInjuryParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Size of the map blocks the injuries are grouped into.
        /// </summary>
        [DataMember]
        public uint BlockSize { get; set; }

        /// <summary>
        /// Most seconds after spawning that an injury counts.
        /// </summary>
        [DataMember]
        public float TimeSinceSpawn { get; set; }

        /// <summary>
        /// Content id of the deathmatch.
        /// </summary>
        [DataMember]
        public String UGCIdentifier { get; set; }
        #endregion // Properties
    } // MPDeathmatchInjuryParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
