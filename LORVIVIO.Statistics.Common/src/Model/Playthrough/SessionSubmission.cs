using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Playthrough
{
    /// <summary>
    /// A playthrough session: who played which build on which platform, and when.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SessionSubmission
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String User { get; set; }

        [DataMember]
        public String Build { get; set; }

        [DataMember]
        public LORVIVIO.Platform.Platform Platform { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }
        #endregion // Properties
    } // SessionSubmission
} // LORVIVIO.Statistics.Common.Model.Playthrough namespace
