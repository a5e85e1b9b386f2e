/*
 * Carries the mean, minimum and maximum physical and virtual memory shortfall for a location taken
 * from ProcessedStatDtoBase.
 */
using System;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    public class ProcessedMemShortfallStatDto : ProcessedStatDtoBase
    {
        #region Properties
        /// <summary>
        /// Means are double so they keep fractions, while the minimums and maximums are whole
        /// UInt32 values.
        /// </summary>
        public double MeanPhysicalShortfall { get; set; }

        public UInt32 MinPhysicalShortfall { get; set; }

        public UInt32 MaxPhysicalShortfall { get; set; }

        public double MeanVirtualShortfall { get; set; }

        public UInt32 MinVirtualShortfall { get; set; }

        public UInt32 MaxVirtualShortfall { get; set; }
        #endregion // Properties
    }
}
