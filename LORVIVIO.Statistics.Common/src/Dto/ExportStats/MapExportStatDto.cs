/*
 * Data contract that carries one map export run to the statistics service. It records who ran the
 * export and on which machine, its settings and hardware, the process memory at start and end, and
 * the outcome.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// One map export run by a user: its machine, settings, memory use and outcome.
    /// </summary>
    [DataContract]
    public class MapExportStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Id the server gave the record; null until it is created.
        /// </summary>
        [DataMember]
        public Int64? Id { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        /// <summary>
        /// Nullable, so a record can carry no end time.
        /// </summary>
        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public Boolean Success { get; set; }

        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String MachineName { get; set; }

        [DataMember]
        public String ExportType { get; set; }

        [DataMember]
        public String ToolsVersion { get; set; }

        [DataMember]
        public Boolean XGEEnabled { get; set; }

        [DataMember]
        public Boolean XGEStandalone { get; set; }

        [DataMember]
        public Int32 XGEForceCPUCount { get; set; }

        [DataMember]
        public UInt32 ExportNumber { get; set; }

        [DataMember]
        public String ProcessorName { get; set; }

        [DataMember]
        public UInt32 ProcessorCores { get; set; }

        [DataMember]
        public UInt64 InstalledMemory { get; set; }

        /// <summary>
        /// Signed 64-bit byte counts; subtracting the start value from the end value gives the
        /// change over the run.
        /// </summary>
        [DataMember]
        public Int64 PrivateBytesStart { get; set; }

        [DataMember]
        public Int64 PrivateBytesEnd { get; set; }

        [DataMember]
        public List<LORVIVIO.Platform.Platform> Platforms { get; set; }

        [DataMember]
        public List<String> SectionNames { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts both lists empty so callers can add to them directly. DataContractSerializer does
        /// not run constructors, so after deserialisation a list missing from the data is null.
        /// </summary>
        public MapExportStatDto()
        {
            this.Platforms = new List<LORVIVIO.Platform.Platform>();
            this.SectionNames = new List<String>();
        }
        #endregion // Constructor(s)
    } // MapExportStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
