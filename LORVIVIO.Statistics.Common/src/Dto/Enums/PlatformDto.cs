using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    /// <summary>
    /// Platform value with its display name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PlatformDto : EnumDto<LORVIVIO.Platform.Platform>
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public PlatformDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlatformDto(LORVIVIO.Platform.Platform platform, String name)
            : base(platform, name)
        {
        }
        #endregion // Constructor(s)
    } // PlatformDto
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
