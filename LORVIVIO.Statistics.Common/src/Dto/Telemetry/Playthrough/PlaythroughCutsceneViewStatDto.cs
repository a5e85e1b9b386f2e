using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Playthrough
{
    using System.Xml.Serialization;

    /// <summary>
    /// One cutscene within a playthrough. A null Start or End means that event was not recorded.
    /// </summary>
    [DataContract]
    public class PlaythroughCutsceneViewStatDto : DtoBase
    {
        /// <summary>
        /// The name of this cutscene.
        /// </summary>
        [DataMember]
        public String CutsceneName { get; set; }

        /// <summary>
        /// The datetime of the cutscene start event. If this is null it wasn't played.
        /// </summary>
        [DataMember]
        public DateTime? Start { get; set; }

        /// <summary>
        /// The datetime of the cutscene end event. If this is null it wasn't played.
        /// </summary>
        [DataMember]
        public DateTime? End { get; set; }

        /// <summary>
        /// Indicates whether this cutscene was skipped.
        /// </summary>
        [DataMember]
        public bool CutsceneSkipped { get; set; }
    }
}
