namespace LORVIVIO.Statistics.Common.Dto.Reports
{
    using System;
    using System.Runtime.Serialization;
    using LORVIVIO.Model.Common.Report;

    /// <summary>
    /// Represents a row to output into the lua file.
    /// </summary>
    [DataContract]
    [ReportType]
    public class BuildSummaryData
    {
        /// <summary>
        /// The name of this build this game assee stat data set relates to.
        /// </summary>
        [DataMember]
        public String Identifier { get; set; }

        /// <summary>
        /// Indicates whether their is any game asset statistc data for the current build
        /// identifier.
        /// </summary>
        [DataMember]
        public bool HasAssetStats { get; set; }

        /// <summary>
        /// Indicates whether any processed telemetry data is available for the current
        /// build identifier.
        /// </summary>
        [DataMember]
        public bool HasProcessedStats { get; set; }
    } // BuildSummaryData
} // LORVIVIO.Statistics.Common.Dto.Reports
