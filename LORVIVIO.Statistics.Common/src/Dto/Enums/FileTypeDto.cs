using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    /// <summary>
    /// FileType value with its display name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FileTypeDto : EnumDto<LORVIVIO.Platform.FileType>
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public FileTypeDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileTypeDto(LORVIVIO.Platform.FileType fileType, String name)
            : base(fileType, name)
        {
        }
        #endregion // Constructor(s)
    } // FileTypeDto
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
