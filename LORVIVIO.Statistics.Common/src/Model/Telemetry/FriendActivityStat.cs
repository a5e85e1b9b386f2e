/*
 * Tallies, for one character code, how many friend activities ended in success, failure or abort,
 * using three independent unsigned counters.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    public class FriendActivityStat
    {
        #region Properties
        /// <summary>
        /// Character is a plain int code; nothing here maps it to a name or checks its range.
        /// </summary>
        [DataMember]
        public int Character
        {
            get;
            set;
        }

        [DataMember]
        public UInt32 SuccessCount
        {
            get;
            set;
        }

        [DataMember]
        public UInt32 FailedCount
        {
            get;
            set;
        }

        [DataMember]
        public UInt32 AbortedCount
        {
            get;
            set;
        }
        #endregion
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
