using System;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    /// <summary>
    /// Data Transfer Object for aggregate indoor process draw list stat
    /// data.  This is well-known to Stats server and simply writes out 
    /// Xml for insertion into database.
    /// </summary>
    [Serializable]
    [XmlRoot("DrawListStat")]
    public class ProcessedDrawListStatDto : ProcessedStatDtoBase
    {
        #region Properties
        /// <summary>
        /// Value of the stat; or an aggregated value over some business logic.
        /// </summary>
        [XmlElement("Value")]
        public double Value { get; set; }
        #endregion // Properties
    } // ProcessedDrawListStatDto
}
