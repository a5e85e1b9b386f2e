using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    /// <summary>
    /// Stats report for summing the amount of GTAMP$ gained per-hour per-character.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPHourlyCashReport : VerticaTelemetryReportBase<List<HourlyCashStat>>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaMPHourlyCash";

        #endregion // Constants

        #region IStatsReport Interface Properties

        /// <summary>
        /// Whether debug data is included is decided by the query. Required means the caller must
        /// always state it.
        /// </summary>
        [ReportParameter(Required = true)]
        public bool IncludeDebug
        {
            get;
            set;
        }
        
        #endregion // IStatsReport Interface Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPHourlyCashReport()
            : base(c_name)
        {
        }

        #endregion // Constructor(s)

        #region VerticaTelemetryReportBase Methods

        /// <summary>
        /// Runs this report.
        /// </summary>
        /// <param name="locator">
        /// Repository locator.
        /// </param>
        /// <param name="log">
        /// Log object used to log any errors.
        /// </param>
        /// <param name="server">
        /// Report server instance guaranteed to be a Vertica server.
        /// </param>
        /// <returns>
        /// The report results.
        /// </returns>
        protected override List<HourlyCashStat> Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            MPHourlyCashParams parameters = new MPHourlyCashParams();
            parameters.IncludeDebug = IncludeDebug;
            SetDefaultParams(locator, parameters);
            
            List<HourlyCashStat> stats;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                stats = (List<HourlyCashStat>)client.RunReport(ReportNames.MPHourlyCashReport, parameters);
            }

            // Rank needs cumulative XP, so it is computed after the query on the full result.
            SetRankInfo(stats, locator);
            return stats;
        }

        /// <summary>
        /// Sets a fractional rank per hour, where the whole part is the level and the fraction is
        /// progress toward the next level. For example, with level 3 at 1000 XP and level 4 at 2000
        /// XP, a total of 1500 gives 3.5.
        /// </summary>
        private void SetRankInfo(List<HourlyCashStat> stats, IRepositoryLocator locator)
        {
            // Get all the available ranks from which we can calculate the in-game items
            IList<Rank> ranks = locator.FindAll<Rank>().OrderBy(item => item.Level).ToList<Rank>();
            decimal totalXP = 0;
            // Hours are walked in ascending order so totalXP is a running sum. The list itself
            // keeps its original order.
            foreach (HourlyCashStat item in stats.OrderBy(item => item.GameplayHour))
            {
                totalXP += item.XPEarned;
                // The highest rank already reached and the lowest not yet reached. At the top,
                // nextRank is null.
                Rank prevRank = ranks.Where(rank => rank.Experience <= totalXP).OrderBy(rank => rank.Experience).LastOrDefault();
                Rank nextRank = ranks.Where(rank => rank.Experience > totalXP).OrderBy(rank => rank.Experience).FirstOrDefault();

                float prevRankExperience = prevRank != null ? prevRank.Experience : 0;
                // prevRank.Level is read without a null check, so XP below every rank threshold
                // throws. At level 100 no progress fraction is added.
                float nextRankExperience = prevRank.Level == 100 ? 100 : nextRank.Experience;
                item.Rank = (prevRank != null ? prevRank.Level : 0);
                item.Rank += (prevRank.Level == 100 ? 0 : (((float)totalXP - prevRankExperience) / (nextRankExperience - prevRankExperience)));
            }
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
