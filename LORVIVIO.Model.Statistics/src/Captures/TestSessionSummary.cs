/*
 * Holds summary figures for a test session: one fps SummaryInfo and lists of CPU, thread and
 * draw-list summaries. Nothing here computes them; the constructor only creates the three empty
 * lists, and FpsInfo stays null until a caller sets it.
 */
using System.Collections.Generic;

namespace LORVIVIO.Model.Statistics.Captures
{
    [System.Runtime.Serialization.DataContract]
    public class TestSessionSummary
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public SummaryInfo FpsInfo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<CpuSummaryInfo> CpuInfo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<ThreadSummaryInfo> ThreadInfo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<DrawListSummaryInfo> DrawListInfo { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public TestSessionSummary()
        {
            this.CpuInfo = new List<CpuSummaryInfo>();
            this.ThreadInfo = new List<ThreadSummaryInfo>();
            this.DrawListInfo = new List<DrawListSummaryInfo>();
        }
        #endregion // Constructor(s)
    } // TestSessionSummary
}
