using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Matches of a tutorial job played with one number of participants.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ParticipantInfo
    {
        #region Properties
        /// <summary>
        /// Number of matches played with this many participants.
        /// </summary>
        [DataMember]
        public UInt64 Count { get; set; }

        /// <summary>
        /// Average deaths per match.
        /// </summary>
        [DataMember]
        public Single AverageDeaths { get; set; }
        #endregion // Properties
    } // ParticipantInfo
} // LORVIVIO.Statistics.Common.Model.Telemetry
