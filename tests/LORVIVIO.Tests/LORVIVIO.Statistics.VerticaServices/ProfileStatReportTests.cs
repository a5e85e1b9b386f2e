using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;
using LORVIVIO.TELLAVO;
using LORVIVIO.Tests.Configuration;
using Vertica.Data.VerticaClient;
using Xunit;

namespace LORVIVIO.Tests.VerticaServices
{
    /// <summary>
    /// The combined and historical profile stat reports, run through the hosted report service
    /// against profile stats the test put into the statistics database.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ProfileStatReportTests
    {
        private const String TestStat = "TEST_COMBINED_STAT";

        [Fact]
        public void CombinedProfileStatsAreBucketedThroughTheService()
        {
            WithPreparedReportService(client =>
            {
                CombinedProfileStatParams parameters = new CombinedProfileStatParams
                {
                    StatNames = new List<Tuple<String, String>> { Tuple.Create(TestStat, "0") },
                    IgnoreDefaultValues = true,
                    BucketSize = 10
                };
                parameters.Platforms.Add(TELLAVOPlatform.PS3);

                List<ProfileStatDto> buckets = (List<ProfileStatDto>)client.RunReport(ReportNames.CombinedProfileStatReport, parameters);

                // Only each gamer's latest value counts: alpha's 12 (not its older 5) and
                // beta's 17 share the 10-20 bucket, gamma's 25 is alone in 20-30.
                Assert.Equal(2, buckets.Count);
                Assert.Equal(10.0, buckets[0].BucketMin);
                Assert.Equal("29", buckets[0].Total);
                Assert.Equal("2", buckets[0].YValue);
                Assert.Equal(20.0, buckets[1].BucketMin);
                Assert.Equal("25", buckets[1].Total);
                Assert.Equal("1", buckets[1].YValue);

                // A report given another report's parameters is refused, not run.
                Assert.Throws<FaultException>(() => client.RunReport(ReportNames.CombinedProfileStatReport,
                    new PerformanceParams { Platform = TELLAVOPlatform.PS3 }));
            });
        }

        [Fact]
        public void CombinedProfileStatDefaultsOfMissingGamersFillTheBucketOfTheDefault()
        {
            WithPreparedReportService(client =>
            {
                // Four gamers are counted and three have the stat, so one gamer gets its default 35.
                CombinedProfileStatParams parameters = new CombinedProfileStatParams
                {
                    StatNames = new List<Tuple<String, String>> { Tuple.Create(TestStat, "35") },
                    BucketSize = 10
                };
                parameters.Platforms.Add(TELLAVOPlatform.PS3);

                List<ProfileStatDto> buckets = (List<ProfileStatDto>)client.RunReport(ReportNames.CombinedProfileStatReport, parameters);
                Assert.Equal(3, buckets.Count);
                Assert.Equal(30.0, buckets[2].BucketMin);
                Assert.Equal("35", buckets[2].Total);
                Assert.Equal("1", buckets[2].YValue);

                // Without a bucket size the default joins the single bucket.
                parameters.BucketSize = null;
                buckets = (List<ProfileStatDto>)client.RunReport(ReportNames.CombinedProfileStatReport, parameters);
                ProfileStatDto bucket = Assert.Single(buckets);
                Assert.Equal("89", bucket.Total);
                Assert.Equal("4", bucket.YValue);
            });
        }

        [Fact]
        public void HistoricalProfileStatsAreFilteredByCountryAlone()
        {
            WithPreparedReportService(client =>
            {
                // Of the accounts only account 1 is in GB, so its walking time is the one value.
                HistoricalProfileStatParams parameters = new HistoricalProfileStatParams
                {
                    StartDate = new DateTime(2020, 1, 1),
                    EndDate = new DateTime(2020, 1, 2),
                    SampleIntervalMinutes = 60
                };
                parameters.Platforms.Add(TELLAVOPlatform.PS3);
                parameters.CountryCodes.Add("GB");

                List<ProfileStatHistoricalDto> values = (List<ProfileStatHistoricalDto>)client.RunReport(ReportNames.HistoricalProfileStatReport, parameters);
                Assert.Equal("1", Assert.Single(values).Value);
            });
        }

        /// <summary>
        /// Prepares the database on a Vertica server of the test's own and hands a client of the hosted report
        /// service to the test, on a thread of its own.
        /// </summary>
        private static void WithPreparedReportService(Action<IReportService> action)
        {
            OwnThread.Run(() =>
            {
                Assert.NotNull(ToolsRoot.Config);
                IVerticaServer server = VerticaTestDatabase.OwnPort(new StatisticsConfig().DefaultServer.VerticaServer);
                PrepareDatabase(server);
                VerticaTestDatabase.WithReportService(server, action);
            });
        }

        /// <summary>
        /// Creates the schema and puts in the test stat's history of three gamers, and the walking
        /// time of four PS3 accounts, by which the report counts all gamers; account 1 is in GB.
        /// </summary>
        private static void PrepareDatabase(IVerticaServer server)
        {
            using (VerticaConnection conn = VerticaTestDatabase.Open(server))
            {
                VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.ProfileStats (GamerHandle, StatId, StatName, IntegerValue, LastUpdated) VALUES " +
                    "('alpha', 1, @stat, 5, '2020-01-01'), ('alpha', 1, @stat, 12, '2020-02-01'), " +
                    "('beta', 1, @stat, 17, '2020-01-01'), ('gamma', 1, @stat, 25, '2020-01-01')", new VerticaParameter("stat", TestStat));
                for (int account = 1; account <= 4; account++)
                {
                    VerticaTestDatabase.Execute(conn, "INSERT INTO socialclub.PlayerAccount (AccountId, PlatformId, SolvitraId, CreatedDate) VALUES (@a, @p, @a, '2020-01-01')",
                        new VerticaParameter("a", account), new VerticaParameter("p", TELLAVOPlatformUtils.PlatformToTellavoId(TELLAVOPlatform.PS3)));
                    VerticaTestDatabase.Execute(conn, "INSERT INTO socialclub.SolvitraAccount (SolvitraId, CountryCode, CreatedDate) VALUES (@a, @c, '2020-01-01')",
                        new VerticaParameter("a", account), new VerticaParameter("c", account == 1 ? "GB" : "FR"));
                    VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.ProfileStats (PlayerAccountId, StatId, StatName, IntegerValue, LastUpdated) VALUES (@a, 2, 'SP0_TIME_WALKING', 1, '2020-01-01')",
                        new VerticaParameter("a", account));
                }
            }
        }
    }
}
