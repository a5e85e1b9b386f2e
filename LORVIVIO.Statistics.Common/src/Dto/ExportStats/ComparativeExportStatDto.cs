using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// A user's latest full export time of one section, with its export and build parts.
    /// </summary>
    [DataContract]
    public class ComparativeExportStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String SectionName { get; set; }

        [DataMember]
        public DateTime ExportDate { get; set; }

        [DataMember]
        public TimeSpan? ExportTime { get; set; }

        [DataMember]
        public TimeSpan? BuildTime { get; set; }

        [DataMember]
        public TimeSpan? TotalTime { get; set; }
        #endregion // Properties
    } // ComparativeExportStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
