using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.IISHost;
using LORVIVIO.Statistics.Server.Services;
using Xunit;
using DailySummary = LORVIVIO.Statistics.Common.Model.MapExport.DailySummary;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// The map export reports run through the report service, over the wire, on the MariaDB
    /// database of the toolsroot's "iis" statistics server.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MapExportReportTests
    {
        [Fact]
        public void DailySummaryTimesEachUsersExportsInSeconds()
        {
            OwnThread.Run(() =>
            {
                string user = "exporter" + Guid.NewGuid().ToString("N");
                DateTime start = new DateTime(2001, 2, 3, 10, 0, 0);
                DailySummary summary = ExportAndSummarise(user, start, (exports, export) =>
                {
                    export.End = start.AddSeconds(150);
                    export.Success = true;
                    exports.UpdateMapExportStat(export.Id.ToString(), export);
                });
                var stats = summary.UserStats.Single(item => item.Username == user);
                Assert.Equal(150, stats.TotalTime);
                Assert.Equal(150, stats.MaxTime);
            });
        }

        [Fact]
        public void DailySummaryListsEachSectionExportWithItsTime()
        {
            OwnThread.Run(() =>
            {
                string user = "exporter" + Guid.NewGuid().ToString("N");
                DateTime start = new DateTime(2001, 2, 4, 10, 0, 0);
                DailySummary summary = ExportAndSummarise(user, start, (exports, export) =>
                    exports.CreateSectionExportStat(export.Id.ToString(), new SectionExportStatDto { Start = start, End = start.AddSeconds(60), Success = true }));
                var step = summary.ExportStats.Single(item => item.Username == user).SubSteps.Single();
                Assert.Equal("Unknown section export", step.Name);
                Assert.Equal(60.0, step.Time);
            });
        }

        /// <summary>
        /// Stores an unfinished export of type 'Everything' of the user that starts at the given time.
        /// </summary>
        internal static MapExportStatDto NewExport(MapExportStatService exports, string user, DateTime start)
        {
            return exports.CreateMapExportStat(new MapExportStatDto
            {
                Start = start,
                Username = user,
                MachineName = "builder",
                ExportType = "Everything",
                Platforms = new List<LORVIVIO.Platform.Platform>(),
                SectionNames = new List<string>(),
            });
        }

        /// <summary>
        /// Stores a map export of the user that starts at the given time, lets the caller add to it, and runs the
        /// daily summary of its day.
        /// </summary>
        private static DailySummary ExportAndSummarise(string user, DateTime start, Action<MapExportStatService, MapExportStatDto> add)
        {
            IServer server = GameAssetServiceTests.Server();
            MapExportStatService exports = new MapExportStatService(server);
            MapExportStatDto export = NewExport(exports, user, start);
            add(exports, export);

            // The report service hosted as the web server hosts it, asked by a client over the wire.
            Uri address = GameAssetServiceTests.FreeAddress("Report.svc");
            ServiceHost host = LocalSite.Open(typeof(ReportService), address);
            try
            {
                using (ReportClient reports = new ReportClient(new BasicHttpBinding(), new EndpointAddress(address), false))
                {
                    List<ReportParameter> parameters = reports.GetReportParameters("MapExportsDailySummary");
                    parameters.Single(item => item.Name == "Date").Value = start.Date.ToString("yyyy-MM-dd");
                    parameters.Where(item => item.Name == "HourOffset").ToList().ForEach(item => item.Value = "0");
                    return (DailySummary)reports.RunReport("MapExportsDailySummary", true, parameters);
                }
            }
            finally
            {
                host.Close();
            }
        }
    }
}
