namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LORVIVIO.Model.Common.Animation;

    /// <summary>
    /// Carries a ClipDictionaryCategory value with its display name. The parameterless constructor
    /// lets serializers create the object before they set its members.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClipDictionaryCategoryDto : EnumDto<ClipDictionaryCategory>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClipDictionaryCategoryDto"/> class.
        /// </summary>
        public ClipDictionaryCategoryDto()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClipDictionaryCategoryDto"/> class.
        /// </summary>
        public ClipDictionaryCategoryDto(ClipDictionaryCategory category, String name)
            : base(category, name)
        {
        }
    }
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
