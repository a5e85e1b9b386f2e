/*
 * Data contract for one map export job sent to the network export farm: job id, user and machine,
 * export type, a creation number, and the names of the sections exported.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// A map export job handed to the network export farm.
    /// </summary>
    [DataContract]
    public class MapNetworkExportStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public String JobId { get; set; }

        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String MachineName { get; set; }

        [DataMember]
        public String ExportType { get; set; }

        [DataMember]
        public Int32 JobCreationNumber { get; set; }

        [DataMember]
        public List<String> SectionNames { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts SectionNames empty; deserialisation skips this constructor, so the list can still
        /// be null on received objects.
        /// </summary>
        public MapNetworkExportStatDto()
        {
            this.SectionNames = new List<String>();
        }
        #endregion // Constructor(s)
    } // MapNetworkExportStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
