using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Playthrough
{
    /// <summary>
    /// One attempt at a checkpoint within a mission attempt.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CheckpointAttemptSubmission
    {
        #region Properties
        [DataMember]
        public Int32 Checkpoint { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public String Comment { get; set; }
        #endregion // Properties
    } // CheckpointAttemptSubmission
} // LORVIVIO.Statistics.Common.Model.Playthrough namespace
