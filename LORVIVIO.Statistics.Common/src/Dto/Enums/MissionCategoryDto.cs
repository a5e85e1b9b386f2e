namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LORVIVIO.Model.Common.Mission;

    /// <summary>
    /// Carries a MissionCategory value with its display name. The parameterless constructor lets
    /// serializers create the object before they set its members.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MissionCategoryDto : EnumDto<MissionCategory>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissionCategoryDto"/> class.
        /// </summary>
        public MissionCategoryDto()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissionCategoryDto"/> class.
        /// </summary>
        public MissionCategoryDto(MissionCategory category, String name)
            : base(category, name)
        {
        }
    }
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
