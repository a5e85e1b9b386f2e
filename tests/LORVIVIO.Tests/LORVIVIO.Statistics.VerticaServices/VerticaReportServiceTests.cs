/*
 * Runs the memory pools report end to end. It fills a freshly created schema with one country and
 * three pool samples, hosts the data and report services on a port of the test's own, and then
 * checks both the REST countries answer and the report's single aggregated row. The database must
 * be prepared before WithReportService, because the hosted services read those rows while the
 * action runs. A wrong report name must come back as a fault.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using LORVIVIO.ManagedRage;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.TELLAVO;
using LORVIVIO.Tests.Configuration;
using Vertica.Data.VerticaClient;
using Xunit;

namespace LORVIVIO.Tests.VerticaServices
{
    /// <summary>
    /// The Vertica data and report services, hosted as the web server would host them, answering
    /// from the statistics database (PostgreSQL standing in for Vertica).
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class VerticaReportServiceTests
    {
        /// <summary>
        /// Written as ver into every sample's header row and passed as the Build parameter, so the
        /// report sees all three samples under this build.
        /// </summary>
        private const uint TestBuild = 990001;

        [Fact]
        public void MemoryPoolsReportRunsThroughTheService()
        {
            OwnThread.Run(() =>
            {
                Assert.NotNull(ToolsRoot.Config);
                IVerticaServer server = VerticaTestDatabase.OwnPort(new StatisticsConfig().DefaultServer.VerticaServer);
                // Each sample's build column holds the hash of a configuration name with seed 0.
                // Only a sample carrying this Release hash should match the BuildConfig.Release
                // parameter.
                uint releaseHash = StringHashUtil.atStringHash(BuildConfig.Release.ToString(), 0);
                PrepareDatabase(server, releaseHash);

                // The site is disposed once the action returns, so every call on the client has to
                // happen inside this lambda.
                VerticaTestDatabase.WithReportService(server, client =>
                {
                    // The data service (REST) answers with the countries the database holds.
                    using (WebClient web = new WebClient())
                    {
                        Assert.Contains("<Code>TL</Code><Name>Testland</Name>",
                            web.DownloadString(String.Format("http://{0}:{1}/{2}/Data/Countries", server.Address, server.Port, server.Service)));
                    }

                    PerformanceParams parameters = new PerformanceParams
                    {
                        Build = TestBuild,
                        Platform = TELLAVOPlatform.PS3,
                        BuildConfig = BuildConfig.Release
                    };

                    List<MemoryPoolStat> stats = (List<MemoryPoolStat>)client.RunReport(ReportNames.MemoryPoolsReport, parameters);

                    // Two submissions of the build sampled pool 5 in mission 77; the Debug build's
                    // sample is left out.
                    MemoryPoolStat stat = Assert.Single(stats);
                    Assert.Equal("5", stat.PoolName);
                    Assert.Equal("77", stat.MissionName);
                    // The two Release peaks are 100 and 300, giving min 100, avg (100+300)/2 = 200
                    // and max 300. Had the Debug peak of 900 counted, there would be 3 samples, a
                    // max of 900 and an avg of about 433.3.
                    Assert.Equal(2, stat.NumSamples);
                    Assert.Equal(100u, stat.MinPeak);
                    Assert.Equal(200.0, stat.AvgPeak);
                    Assert.Equal(300u, stat.MaxPeak);

                    // An unknown report name reaches the client as a FaultException rather than as
                    // an empty result.
                    Assert.Throws<FaultException>(() => client.RunReport("NoSuchReport", parameters));
                });
            });
        }

        /// <summary>
        /// Creates the schema and puts in three pool samples of the test build: two in the Release
        /// configuration and one in Debug.
        /// </summary>
        private static void PrepareDatabase(IVerticaServer server, uint releaseHash)
        {
            using (VerticaConnection conn = VerticaTestDatabase.Open(server))
            {
                // This row is the one the REST Countries request must return.
                VerticaTestDatabase.Execute(conn, "INSERT INTO socialclub.Country (Name, Code) VALUES ('Testland', 'TL')");
                uint debugHash = StringHashUtil.atStringHash(BuildConfig.Debug.ToString(), 0);
                // Each entry is a submission id, a build configuration hash and a pool peak. The
                // ids differ, so each sample has its own header row.
                long[][] samples = { new long[] { 9900011, releaseHash, 100 }, new long[] { 9900012, releaseHash, 300 }, new long[] { 9900013, debugHash, 900 } };
                foreach (long[] sample in samples)
                {
                    // A fresh set of parameters is built for each of the three statements instead
                    // of sharing one array between commands.
                    Func<VerticaParameter[]> values = () => new[]
                    {
                        new VerticaParameter("ver", TestBuild), new VerticaParameter("id", sample[0]),
                        new VerticaParameter("build", sample[1]), new VerticaParameter("peak", sample[2])
                    };
                    VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5_header (SubmissionId, ver) VALUES (@id, @ver)", values());
                    VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5Debug_MEMORY_POOL (SubmissionId, TupleId, build, m) VALUES (@id, 1, @build, 77)", values());
                    // The pool row points at the mission row above through ParentId 1, which
                    // matches TupleId 1 of the same submission. n = 5 and mission 77 come back as
                    // PoolName and MissionName.
                    VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5Debug_MEMORY_POOL_POOLS (SubmissionId, TupleId, ParentId, n, p) VALUES (@id, 2, 1, 5, @peak)", values());
                }
            }
        }
    }
}
