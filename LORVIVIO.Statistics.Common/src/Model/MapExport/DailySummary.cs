using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.MapExport
{
    /// <summary>
    /// The map exports of one day, by user, by section and one by one.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class DailySummary
    {
        #region Properties
        [DataMember]
        public List<UserSummary> UserStats { get; set; }

        [DataMember]
        public List<SectionSummary> SectionStats { get; set; }

        [DataMember]
        public List<ExportDetails> ExportStats { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public DailySummary()
        {
            this.UserStats = new List<UserSummary>();
            this.SectionStats = new List<SectionSummary>();
            this.ExportStats = new List<ExportDetails>();
        }
        #endregion // Constructor(s)
    } // DailySummary
} // LORVIVIO.Statistics.Common.Model.MapExport namespace
