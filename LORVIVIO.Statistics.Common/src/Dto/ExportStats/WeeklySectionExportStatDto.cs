/*
 * Pairs a section name with its average export time over one week; WeeklyExportStatDto collects
 * these in its SectionStats list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// The average export time of one section over a week.
    /// </summary>
    [DataContract]
    public class WeeklySectionExportStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public String SectionName { get; set; }

        /// <summary>
        /// This is a plain Double, so the time unit is set by the code that computes the average,
        /// not by this type.
        /// </summary>
        [DataMember]
        public Double AverageExportTime { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public WeeklySectionExportStatDto(String sectionName, Double averageExportTime)
        {
            this.SectionName = sectionName;
            this.AverageExportTime = averageExportTime;
        }
        #endregion // Constructor(s)
    } // WeeklySectionExportStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
