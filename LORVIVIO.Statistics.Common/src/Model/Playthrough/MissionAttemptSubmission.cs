/*
 * Data contract for one mission attempt in a playthrough: the mission, its start and optional end
 * time, whether it passed, and a comment. It is marked for both binary and data contract
 * serialisation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Playthrough
{
    /// <summary>
    /// One attempt at a mission within a playthrough session.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MissionAttemptSubmission
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String MissionIdentifier { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        /// <summary>
        /// Null when no end time is recorded for the attempt.
        /// </summary>
        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public bool Passed { get; set; }

        [DataMember]
        public String Comment { get; set; }
        #endregion // Properties
    } // MissionAttemptSubmission
} // LORVIVIO.Statistics.Common.Model.Playthrough namespace
