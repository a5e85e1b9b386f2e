using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// A collection of weekly stats exchanged as one object.
    /// </summary>
    [DataContract(Name = "WeeklyExportStats")]
    public class WeeklyExportStatDtos : IDtos<WeeklyExportStatDto>
    {
        #region Properties
        [DataMember]
        public List<WeeklyExportStatDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public WeeklyExportStatDtos()
        {
            this.Items = new List<WeeklyExportStatDto>();
        }
        #endregion // Constructor(s)
    } // WeeklyExportStatDtos
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
