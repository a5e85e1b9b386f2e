namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LORVIVIO.Model.Common.Mission;

    /// <summary>
    /// Carries a MissionAttemptResult value with its display name. The parameterless constructor
    /// lets serializers create the object before they set its members.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MissionAttemptResultDto : EnumDto<MissionAttemptResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissionAttemptResultDto"/> class.
        /// </summary>
        public MissionAttemptResultDto()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissionAttemptResultDto"/> class.
        /// </summary>
        public MissionAttemptResultDto(MissionAttemptResult result, String name)
            : base(result, name)
        {
        }
    }
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
