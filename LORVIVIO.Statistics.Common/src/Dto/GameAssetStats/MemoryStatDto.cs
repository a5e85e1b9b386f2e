using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents physical and virtual memory sizes
    /// </summary>
    [DataContract]
    public class MemoryStatDto : DtoBase
    {
        #region Constructor(s)

        /// <summary>
        /// Default constructor (required by .Net serialisation)
        /// </summary>
        public MemoryStatDto()
        {
        }

        /// <summary>
        /// Constructor which sets up the statistics properties
        /// </summary>
        /// <param name="physicalSize"></param>
        /// <param name="virtualSize"></param>
        public MemoryStatDto(uint physicalSize, uint virtualSize)
        {
            // Both sizes are in bytes; as uint they range from 0 to 4294967295.
            this.PhysicalSize = physicalSize;
            // The parameterless constructor leaves both sizes at 0.
            this.VirtualSize = virtualSize;
        }
        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Physical size in bytes.
        /// </summary>
        [DataMember]
        public uint PhysicalSize { get; set; }

        /// <summary>
        /// Virtual size in bytes.
        /// </summary>
        [DataMember]
        public uint VirtualSize { get; set; }
        #endregion
    } // MemoryStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
