using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Playthrough
{
    using System.Xml.Serialization;

    /// <summary>
    /// One mission attempt. Pass and fail are separate flags, so both can be false when no outcome
    /// was recorded.
    /// </summary>
    [DataContract]
    public class PlaythroughMissionAttemptStatDto : DtoBase
    {
        /// <summary>
        /// Optional identifier for the mission.
        /// </summary>
        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// When in this instance the mission was started.
        /// </summary>
        [DataMember]
        public DateTime? Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        /// <summary>
        /// Whether this mission attempt was passed.
        /// </summary>
        [DataMember]
        public bool MissionPassed { get; set; }

        /// <summary>
        /// Whether this mission attempt was failed.
        /// </summary>
        [DataMember]
        public bool MissionFailed { get; set; }
    }
}
