using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    /// <summary>
    /// BuildConfig value with its display name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BuildConfigDto : EnumDto<BuildConfig>
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public BuildConfigDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BuildConfigDto(BuildConfig buildConfig, String name)
            : base(buildConfig, name)
        {
        }
        #endregion // Constructor(s)
    } // BuildConfigDto
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
