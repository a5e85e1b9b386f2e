using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// One step of the export of a map section.
    /// </summary>
    [DataContract]
    public class SectionExportSubStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Id the server gave the record; null until it is created.
        /// </summary>
        [DataMember]
        public Int64? Id { get; set; }

        [DataMember]
        public SectionExportSubTask? ExportSubTask { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public Boolean Success { get; set; }
        #endregion // Properties
    } // SectionExportSubStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
