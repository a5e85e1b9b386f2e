namespace LORVIVIO.Statistics.Common.Dto.Reports
{
    using System;
    using System.Runtime.Serialization;
    using LORVIVIO.Model.Common.Report;

    /// <summary>
    /// Name and duration of one cutscene for report output. Both properties are data members.
    /// </summary>
    [DataContract]
    [ReportType]
    public class CutsceneSummaryData : IDto
    {
        #region Properties

        /// <summary>
        /// Name of this cutscene
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Duration of this cutscene
        /// </summary>
        [DataMember]
        public float Duration { get; set; }
        #endregion // Properties
    }
}
