using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.MapExport
{
    /// <summary>
    /// The exports of one map section in a period: counts and times (in seconds) of the exports,
    /// their image builds and the section's own exports.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class SectionSummary
    {
        #region Properties
        [DataMember]
        public String SectionName { get; set; }

        [DataMember]
        public Int64 TotalCount { get; set; }

        [DataMember]
        public Decimal? SuccessCount { get; set; }

        [DataMember]
        public Decimal? AvgTotalTime { get; set; }

        [DataMember]
        public Decimal? MaxTotalTime { get; set; }

        [DataMember]
        public Decimal? AvgBuildTime { get; set; }

        [DataMember]
        public Decimal? MaxBuildTime { get; set; }

        [DataMember]
        public Int64 BuildCount { get; set; }

        [DataMember]
        public Decimal? BuildSuccessCount { get; set; }

        [DataMember]
        public Decimal? AvgSectionExportTime { get; set; }

        [DataMember]
        public Int64? MaxSectionExportTime { get; set; }

        [DataMember]
        public Int64 SectionExportCount { get; set; }

        [DataMember]
        public Decimal? SectionExportSuccessCount { get; set; }
        #endregion // Properties
    } // SectionSummary
} // LORVIVIO.Statistics.Common.Model.MapExport namespace
