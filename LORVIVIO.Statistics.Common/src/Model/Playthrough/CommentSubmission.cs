using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Playthrough
{
    /// <summary>
    /// A comment made during a playthrough session.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CommentSubmission
    {
        #region Properties
        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public String Text { get; set; }
        #endregion // Properties
    } // CommentSubmission
} // LORVIVIO.Statistics.Common.Model.Playthrough namespace
