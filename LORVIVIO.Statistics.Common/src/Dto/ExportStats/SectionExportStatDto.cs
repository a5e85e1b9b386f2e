using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// The export of one map section within a map export.
    /// </summary>
    [DataContract]
    public class SectionExportStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Id the server gave the record; null until it is created.
        /// </summary>
        [DataMember]
        public Int64? Id { get; set; }

        [DataMember]
        public String MapSectionIdentifier { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public Boolean Success { get; set; }
        #endregion // Properties
    } // SectionExportStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
