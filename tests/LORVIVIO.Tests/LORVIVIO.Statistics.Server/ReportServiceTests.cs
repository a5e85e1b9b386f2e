using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.Common.Model.Leaderboard;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Services;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.StatisticsConsole;
using LORVIVIO.Tests.VerticaServices;
using MySql.Data.MySqlClient;
using Vertica.Data.VerticaClient;
using Xunit;
using IVerticaReportService = LORVIVIO.Statistics.Common.Vertica.ServiceContract.IReportService;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// The server's report service running its MEF reports over the wire: the Vertica ones ask the
    /// Vertica report service (hosted on 127.0.0.1 over PostgreSQL standing in for Vertica) inside
    /// a transaction on the server's MariaDB database.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ReportServiceTests
    {
        /// <summary>Build "62000.3" as the reports send it: (62000 &lt;&lt; 4) | 3.</summary>
        private const uint TestBuild = 992003;
        private const uint TestLevel = 424242;

        [Fact]
        public void MemoryShortfallReportRunsThroughTheReportService()
        {
            OwnThread.Run(() =>
            {
                // The web server stand-in hosts the statistics server's services and the Vertica services, which
                // the report asks.
                IVerticaServer vertica = new StatisticsConfig().DefaultServer.VerticaServer;
                PrepareVertica(vertica);
                using (StatisticsSite site = new StatisticsSite())
                using (ReportClient service = new ReportClient(new BasicHttpBinding { MaxReceivedMessageSize = Int32.MaxValue }, new EndpointAddress(new Uri(site.Address, "Report.svc")), false))
                {
                    Assert.Contains("VerticaMemoryShortfall", service.GetAvailableReportList());

                    // The client asks for the report's parameters and fills them in by name.
                    List<ReportParameter> parameters = service.GetReportParameters("VerticaMemoryShortfall");
                    Dictionary<String, String> values = new Dictionary<String, String>
                    {
                        { "BuildIdentifier", "62000.3" }, { "PlatformName", "PS3" },
                        { "LevelIdentifier", TestLevel.ToString() }, { "Resolution", "10" }
                    };
                    Assert.Equal(values.Keys.OrderBy(item => item), parameters.Select(item => item.Name).OrderBy(item => item));
                    parameters.ForEach(item => item.Value = values[item.Name]);

                    // Two samples of the level fall in the (10, 10) cell; the other level's is left out.
                    List<MemoryShortfallStat> stats = (List<MemoryShortfallStat>)service.RunReport("VerticaMemoryShortfall", true, parameters);
                    MemoryShortfallStat cell = Assert.Single(stats);
                    Assert.Equal(10f, cell.X);
                    Assert.Equal(10f, cell.Y);
                    Assert.Equal(2, cell.SampleSize);
                    Assert.Equal(100.0, cell.MinPhysicalShortfall);
                    Assert.Equal(200.0, cell.AvgPhysicalShortfall);
                    Assert.Equal(30.0, cell.MaxVirtualShortfall);

                    // A second run of the same parameters is answered from the report cache, even with
                    // the samples gone.
                    VerticaTestDatabase.Open(vertica).Dispose();
                    Assert.Equal(2, ((List<MemoryShortfallStat>)service.RunReport("VerticaMemoryShortfall", false, parameters)).Single().SampleSize);

                    // A parameter left out is refused before the report runs.
                    Assert.ThrowsAny<FaultException>(() => { service.RunReport("VerticaMemoryShortfall", true, parameters.Skip(1).ToList()); });
                }
            });
        }

        [Fact]
        public void MiniGameMedalReportRunsForAGamerWithTwoPlaythroughs()
        {
            OwnThread.Run(() =>
            {
                IVerticaServer vertica = new StatisticsConfig().DefaultServer.VerticaServer;
                VerticaTestDatabase.Open(vertica).Dispose();
                using (StatisticsSite site = new StatisticsSite())
                using (ReportClient service = new ReportClient(new BasicHttpBinding { MaxReceivedMessageSize = Int32.MaxValue }, new EndpointAddress(new Uri(site.Address, "Report.svc")), false))
                {
                    // The server makes its tables on its first command; then the same gamer plays through
                    // twice, as repeat players do.
                    service.GetPresets();
                    IServer server = GameAssetServiceTests.Server();
                    string database = (string)XElement.Load(Path.Combine(site.Root, "etc", "statistics.xml")).Element("servers").Elements("server").Single(item => (string)item.Attribute("name") == "iis").Attribute("db_name");
                    using (MySqlConnection connection = new MySqlConnection(String.Format(
                        "Server={0};Database={1};Uid={2};Pwd={3};SslMode=None;AutoEnlist=false", server.DatabaseLocation, database, server.DatabaseUsername, server.DatabasePassword)))
                    using (MySqlCommand command = new MySqlCommand("INSERT INTO PlaythroughUser (GamerHandle, LeaderboardVersion) VALUES (@handle, 1), (@handle, 1)", connection))
                    {
                        command.Parameters.AddWithValue("@handle", "alpha");
                        connection.Open();
                        command.ExecuteNonQuery();
                    }

                    List<ReportParameter> parameters = service.GetReportParameters("VerticaPerUserMiniGameMedals");
                    parameters.ForEach(item => item.Value = item.Name == "GamerHandlePlatformPairs" ? "<alpha|PS3>" : null);
                    List<PerUserMiniGameMedalStats> stats = (List<PerUserMiniGameMedalStats>)service.RunReport("VerticaPerUserMiniGameMedals", true, parameters);
                    // No medals are recorded for the gamer, so the report answers with none.
                    Assert.Empty(stats);
                }
            });
        }

        [Fact]
        public void KillDeathReportAnswersNullWhenTheVerticaReportDoes()
        {
            OwnThread.Run(() =>
            {
                // A Vertica report service that answers the kill/death query with no result holds the
                // Vertica server's port before the web server stand-in starts.
                int port = GameAssetServiceTests.FreeAddress("").Port;
                using (ServiceHost vertica = new ServiceHost(new NullVerticaReportService()))
                {
                    VerticaKnownTypesBehavior.Apply(vertica.AddServiceEndpoint(typeof(IVerticaReportService),
                        new BasicHttpBinding { MaxReceivedMessageSize = Int32.MaxValue }, "http://127.0.0.1:" + port + "/VerticaService/Reports"));
                    vertica.Open();
                    using (StatisticsSite site = new StatisticsSite(port))
                    using (ReportClient service = new ReportClient(new BasicHttpBinding { MaxReceivedMessageSize = Int32.MaxValue }, new EndpointAddress(new Uri(site.Address, "Report.svc")), false))
                    {
                        List<ReportParameter> parameters = service.GetReportParameters("VerticaKillDeath");
                        parameters.ForEach(item => item.Value = item.Name == "KillMode" ? "true" : null);
                        Assert.Null(service.RunReport("VerticaKillDeath", true, parameters));
                    }
                }
            });
        }

        [Fact]
        public void FinishedAsyncRunKeepsItsProgressWhenTheReportRunsAgain()
        {
            OwnThread.Run(() =>
            {
                ReportService service = new ReportService(GameAssetServiceTests.Server());
                List<ReportParameter> parameters = service.GetReportParameters("MapExportsDailySummary");
                parameters.ForEach(item => item.Value = item.Name == "Date" ? "2001-02-05" : "0");
                IAsyncCommandResult result = service.RunReportAsync("MapExportsDailySummary", true, parameters);
                for (int i = 0; i < 200 && result.Progress < 1.0; ++i)
                    Thread.Sleep(50);
                Assert.Null(result.Exception);

                // A later run of the shared report tells its progress, which is not this run's.
                IStatsReport report = ((IDictionary<string, IStatsReport>)typeof(ReportService)
                    .GetProperty("ReportLookup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service))["MapExportsDailySummary"];
                report.GetType().GetMethod("OnProgressChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, new object[] { 0.5f, "Later run" });
                Assert.Equal(1.0, result.Progress);
                Assert.Null(result.Message);
            });
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private sealed class NullVerticaReportService : IVerticaReportService
        {
            public object RunReport(String reportIdentifier, Object parameters)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the Vertica schema anew from the Vertica service's own SQL and puts in three memory
        /// shortfall samples of the test build: two in the test level, one in another level.
        /// </summary>
        private static void PrepareVertica(IVerticaServer server)
        {
            using (VerticaConnection conn = VerticaTestDatabase.Open(server))
            {
                double[][] samples = { new double[] { 9920031, TestLevel, 12, 18, 100, 10 }, new double[] { 9920032, TestLevel, 15, 11, 300, 30 }, new double[] { 9920033, TestLevel + 1, 12, 18, 900, 90 } };
                foreach (double[] sample in samples)
                {
                    VerticaParameter[] values = { new VerticaParameter("ver", (long)TestBuild), new VerticaParameter("id", (long)sample[0]),
                        new VerticaParameter("lvl", (long)sample[1]), new VerticaParameter("x", sample[2]), new VerticaParameter("y", sample[3]),
                        new VerticaParameter("msf", sample[4]), new VerticaParameter("vsf", sample[5]) };
                    VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5_header (SubmissionId, ver, lvl) VALUES (@id, @ver, @lvl)", values);
                    VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5Debug_HEATMAP (SubmissionId, TupleId, x, y, msf, vsf) VALUES (@id, 1, @x, @y, @msf, @vsf)", values);
                }
            }
        }
    }
}
