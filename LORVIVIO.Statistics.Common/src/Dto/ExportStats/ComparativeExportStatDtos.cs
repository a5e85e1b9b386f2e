/*
 * Wraps a list of comparative export stats so the whole list can be exchanged as one data contract
 * named ComparativeExportStats.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// A collection of comparative stats exchanged as one object.
    /// </summary>
    [DataContract(Name = "ComparativeExportStats")]
    public class ComparativeExportStatDtos : IDtos<ComparativeExportStatDto>
    {
        #region Properties
        [DataMember]
        public List<ComparativeExportStatDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ComparativeExportStatDtos()
        {
            // Creating the list here lets code that builds the object add items at once, without a
            // null check.
            this.Items = new List<ComparativeExportStatDto>();
        }
        #endregion // Constructor(s)
    } // ComparativeExportStatDtos
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
