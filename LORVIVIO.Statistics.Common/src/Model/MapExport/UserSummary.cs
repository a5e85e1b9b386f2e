using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.MapExport
{
    /// <summary>
    /// The map exports of one user in a period.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UserSummary
    {
        #region Properties
        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public Int32 TotalCount { get; set; }

        [DataMember]
        public Int64 SuccessfulCount { get; set; }

        /// <summary>
        /// Seconds spent exporting, in total and in the longest export.
        /// </summary>
        [DataMember]
        public Int32? TotalTime { get; set; }

        [DataMember]
        public Int32? MaxTime { get; set; }
        #endregion // Properties
    } // UserSummary
} // LORVIVIO.Statistics.Common.Model.MapExport namespace
