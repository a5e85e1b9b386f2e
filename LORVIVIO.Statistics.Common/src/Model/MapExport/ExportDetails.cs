using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.MapExport
{
    /// <summary>
    /// One map export: who ran it where, with which settings, how long it took and its steps.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class ExportDetails
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        /// <summary>
        /// Seconds from start to end; null while the export has no end.
        /// </summary>
        [DataMember]
        public Int32? TotalTime { get; set; }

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
        public Boolean Success { get; set; }

        [DataMember]
        public UInt32 ExportNumber { get; set; }

        [DataMember]
        public String ProcessorName { get; set; }

        [DataMember]
        public UInt32 ProcessorCores { get; set; }

        [DataMember]
        public UInt64 InstalledMemory { get; set; }

        [DataMember]
        public UInt64 PrivateBytesStart { get; set; }

        [DataMember]
        public UInt64 PrivateBytesEnd { get; set; }

        /// <summary>
        /// Names of the map sections the export covered.
        /// </summary>
        [DataMember]
        public List<String> SectionsExported { get; set; }

        /// <summary>
        /// Platforms the export was enabled for.
        /// </summary>
        [DataMember]
        public List<LORVIVIO.Platform.Platform> PlatformsEnabled { get; set; }

        /// <summary>
        /// The map check, section exports and image build of the export.
        /// </summary>
        [DataMember]
        public List<ExportDetailsSubStep> SubSteps { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ExportDetails()
        {
            this.SectionsExported = new List<String>();
            this.PlatformsEnabled = new List<LORVIVIO.Platform.Platform>();
            this.SubSteps = new List<ExportDetailsSubStep>();
        }
        #endregion // Constructor(s)
    } // ExportDetails
} // LORVIVIO.Statistics.Common.Model.MapExport namespace
