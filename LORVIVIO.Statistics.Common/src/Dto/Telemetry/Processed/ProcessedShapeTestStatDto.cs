using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    /// <summary>
    /// CPU shape test timings for one block of the map: the minimum, the maximum and the mean.
    /// </summary>
    [DataContract]
    public class ProcessedShapeTestStatDto : ProcessedStatDtoBase
    {
        #region Properties
        /// <summary>
        /// Minimum CPU Shape Test execution time over block of map.
        /// </summary>
        [DataMember]
        public float Min { get; set; }

        /// <summary>
        /// Maximum CPU Shape Test execution time over block of map.
        /// </summary>
        [DataMember]
        public float Max { get; set; }

        /// <summary>
        /// Mean average CPU Shape Test execution time over block of map.
        /// </summary>
        [DataMember]
        public float Mean { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// The internal constructor means only this assembly can create instances.
        /// DataContractSerializer does not call constructors, so it can still build one.
        /// </summary>
        internal ProcessedShapeTestStatDto()
        {
        }
        #endregion // Constructor(s)
    } // ProcessedShapeTestStatDto
}
