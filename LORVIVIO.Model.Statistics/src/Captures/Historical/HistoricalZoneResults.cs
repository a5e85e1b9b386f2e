/*
 * Bundles all historical performance series for one zone: CPU, FPS, frame time, GPU and thread
 * results.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    [DataContract]
    [Serializable]
    [ReportType]
    public class HistoricalZoneResults
    {
        #region Properties
        [DataMember]
        public String ZoneName { get; set; }

        [DataMember]
        public HistoricalCpuResults CpuResults { get; set; }

        [DataMember]
        public HistoricalResults FpsResults { get; set; }

        [DataMember]
        public HistoricalResults FrametimeResults { get; set; }

        [DataMember]
        public HistoricalGpuResults GpuResults { get; set; }

        [DataMember]
        public HistoricalThreadResults ThreadResults { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Every series is created empty here, so a newly built instance has no null series.
        /// ZoneName is stored as given. FpsResults and FrametimeResults are HistoricalResults,
        /// which zero values below 0.0001 and ignore a repeated context.
        /// </summary>
        public HistoricalZoneResults(String zone)
        {
            this.ZoneName = zone;
            this.CpuResults = new HistoricalCpuResults();
            this.FpsResults = new HistoricalResults();
            this.FrametimeResults = new HistoricalResults();
            this.GpuResults = new HistoricalGpuResults();
            this.ThreadResults = new HistoricalThreadResults();
        }
        #endregion // // Constructors
    }
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
