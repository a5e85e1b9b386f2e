/*
 * Holds one week's average export times, one entry per section, together with the date the week
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// The average export times of the sections exported in one week.
    /// </summary>
    [DataContract]
    public class WeeklyExportStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public DateTime StartOfWeek { get; set; }

        [DataMember]
        public List<WeeklySectionExportStatDto> SectionStats { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// There is no parameterless constructor, so code that builds this object must pass the
        /// start of the week.
        /// </summary>
        public WeeklyExportStatDto(DateTime startOfWeek)
        {
            this.StartOfWeek = startOfWeek;
            // The list starts empty; callers add one entry for each section exported that week.
            this.SectionStats = new List<WeeklySectionExportStatDto>();
        }
        #endregion // Constructor(s)
    } // WeeklyExportStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
