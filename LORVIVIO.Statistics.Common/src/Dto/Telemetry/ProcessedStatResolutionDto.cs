using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry
{
    /// <summary>
    /// One map-block resolution, named by its block size, that processing can switch on or off
    /// through Enabled.
    /// </summary>
    [DataContract]
    [XmlRoot("ProcessedStatResolution")]
    [Serializable]
    public class ProcessedStatResolutionDto : EntityDtoBase, IComparable<ProcessedStatResolutionDto>
    {
        #region Properties

        /// <summary>
        /// Gets the block size managed by this processed stat dto (used to identify different resolutions).
        /// </summary>
        [DataMember]
        public uint BlockSize { get; set; }

        /// <summary>
        /// Flag indicating whether processing tasks should store stats at this coarse-level.
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        #endregion // Properties

        #region IComparable<ProcessedStatResolutionDto> Implementation
        /// <summary>
        /// Used to sort a list of ProcessedStatResolutionDtos according to block size.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(ProcessedStatResolutionDto other)
        {
            // By the IComparable convention a null other sorts first, so any instance compares
            // greater than null.
            if (other == null)
                return 1;

            // Order is by BlockSize alone; two resolutions with the same size compare equal
            // whatever Enabled holds, so a sort keeps no set order between them.
            return (this.BlockSize.CompareTo(other.BlockSize));
        }
        #endregion // IComparable<ProcessedStatResolutionDto> Implementation
    } // ProcessedStatResolutionDto
}
