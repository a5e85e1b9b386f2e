using System;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    /// <summary>
    /// Processed Generic Stat; representing a given block of coverage for a set
    /// section of the map at a point in time - this is best effort attempted and it
    /// is up to the consumer to either infer continuity or plumb the gaps in the data.
    /// </summary>
    [Serializable]
    [XmlRoot("ProcessedStat")]
    public class ProcessedStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Location for the Processed Stat (BlockSize is used to determine size of block).
        /// </summary>
        [XmlElement("Location")]
        public Vector2f Location { get; set; }

        /// <summary>
        /// Value of the Stat.
        /// </summary>
        [XmlElement("Value")]
        public double Value { get; set; }
        #endregion // Properties
    } // ProcessedStatDto
}
