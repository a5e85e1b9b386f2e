using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;
using LORVIVIO.TELLAVO;
using LORVIVIO.Tests.Configuration;
using Vertica.Data.VerticaClient;
using Xunit;

namespace LORVIVIO.Tests.VerticaServices
{
    /// <summary>
    /// The reports and searches of the Vertica services over two gamers, alpha (account 1, in the
    /// hour from 10:00) and beta (account 2, from 11:00), members of clan 5, on rows the test puts in.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class VerticaGamerReportTests
    {
        private static readonly DateTime Day = new DateTime(2020, 1, 1);

        [Fact]
        public void GamerReportsAndSearchesAnswerFromRows()
        {
            OwnThread.Run(() =>
            {
                Assert.NotNull(ToolsRoot.Config);
                IVerticaServer server = VerticaTestDatabase.OwnPort(new StatisticsConfig().DefaultServer.VerticaServer);
                PrepareDatabase(server);

                VerticaTestDatabase.WithReportService(server, client =>
                {
                    // The clan's members and the gamers an empty search finds, through 134's data client.
                    Assert.Equal(new[] { "1 alpha PS3", "2 beta PS3", "1 alpha PS3", "2 beta PS3" }, SearchGamers(server.Port));

                    TelemetryParams telemetry = new TelemetryParams { StartDate = Day, EndDate = Day.AddDays(1) };
                    telemetry.Platforms.Add(TELLAVOPlatform.PS3);
                    Assert.Equal(new[] { "1 alpha PS3", "2 beta PS3" }, Describe((List<Gamer>)client.RunReport(ReportNames.OnlineGamersReport, telemetry)));

                    // Mission A passed by alpha and failed by beta; B failed by alpha, ended with result 3 by beta.
                    List<MissionAttemptStat> missions = (List<MissionAttemptStat>)client.RunReport(ReportNames.MissionsAttemptsReport, telemetry);
                    Assert.Equal(new[] { "A 2 150 1 1 0 0", "B 2 40 0 1 0 1" }, missions.Select(item => String.Join(" ", item.MissionName,
                        item.TotalAttempts, item.TotalTime, item.TotalPassed, item.TotalFailed, item.TotalCancelled, item.TotalUnknown)));

                    // Alpha visits site 7 twice and site 8, beta site 7; durations in seconds.
                    PerUserTelemetryParams perUser = new PerUserTelemetryParams { StartDate = Day, EndDate = Day.AddDays(1) };
                    perUser.GamerHandlePlatformPairs.Add(Tuple.Create("alpha", TELLAVOPlatform.PS3));
                    perUser.GamerHandlePlatformPairs.Add(Tuple.Create("beta", TELLAVOPlatform.PS3));
                    List<PerUserWebsiteVisitStats> visits = (List<PerUserWebsiteVisitStats>)client.RunReport(ReportNames.PerUserWebsiteVisitsReport, perUser);
                    Assert.Equal(new[] { "alpha 7:2:5 8:1:1", "beta 7:1:4" }, visits.OrderBy(item => item.GamerHandle).Select(item =>
                        item.GamerHandle + " " + String.Join(" ", item.Data.OrderBy(stat => stat.Hash).Select(stat => stat.Hash + ":" + stat.Count + ":" + stat.Duration))));

                    // One gamer in each hour; alpha buys pack 100 and beta pack 200 and an amount of no pack.
                    HistoricalTelemetryParams hourly = new HistoricalTelemetryParams { StartDate = Day, EndDate = Day.AddDays(1), GroupMode = DateTimeGroupMode.Hour };
                    hourly.Platforms.Add(TELLAVOPlatform.PS3);
                    HistoricalConcurrentUserStats online = (HistoricalConcurrentUserStats)client.RunReport(ReportNames.ConcurrentUsersReport, hourly);
                    Assert.Equal(2, online.UniqueGamers);
                    Assert.Equal(new[] { "10 1", "11 1" }, online.Stats.OrderBy(item => item.Min).Select(item => item.Min.Hour + " " + item.Value));

                    CashPurchaseParams cash = new CashPurchaseParams { StartDate = Day, EndDate = Day.AddDays(1), GroupMode = DateTimeGroupMode.Day, ValidAmounts = { 100, 200 } };
                    cash.Platforms.Add(TELLAVOPlatform.PS3);
                    CashPurchaseData purchases = (CashPurchaseData)client.RunReport(ReportNames.CashPurchaseReport, cash);
                    Assert.Equal(new[] { "100 1 1", "200 1 1" }, purchases.CashPackData.OrderBy(item => item.InGameAmount).Select(item =>
                        item.InGameAmount + " " + Assert.Single(item.Stats).TimesPurchased + " " + item.Stats[0].UniqueGamers));
                    Assert.Equal(Day, purchases.CashPackData[0].Stats[0].Min);
                    Assert.Equal(2.0 / 3.0, purchases.TotalPercentage, 6);

                    // Over the day alpha's kills grow by 20 and deaths by 10 (2), beta's by 12 and 2 (6).
                    DividedProfileStatParams divided = new DividedProfileStatParams { StartDate = Day, BucketSize = 5 };
                    divided.Platforms.Add(TELLAVOPlatform.PS3);
                    divided.NumeratorStatNames.Add(Tuple.Create("KILLS", "0"));
                    divided.DenominatorStatNames.Add(Tuple.Create("DEATHS", "0"));
                    List<ProfileStatDto> ratios = (List<ProfileStatDto>)client.RunReport(ReportNames.DividedDiffProfileStatReport, divided);
                    Assert.Equal(new[] { "0-5 1 2", "5-10 1 6" }, ratios.Select(item => item.Bucket + " " + item.YValue + " " + item.Total));
                });
            });
        }

        private static IEnumerable<String> Describe(IEnumerable<Gamer> gamers)
        {
            return gamers.Select(item => item.Id + " " + item.GamerHandle + " " + item.Platform).OrderBy(item => item);
        }

        /// <summary>
        /// Runs the clan member and gamer searches through 134's data client in an application domain
        /// whose configuration holds the client's endpoint, as a client program's configuration would.
        /// </summary>
        private static String[] SearchGamers(int port)
        {
            String config = Path.Combine(Path.GetTempPath(), "vertica-data-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><system.serviceModel><behaviors><endpointBehaviors><behavior name='rest'><webHttp/>" +
                "</behavior></endpointBehaviors></behaviors><client><endpoint address='http://127.0.0.1:8080/VerticaService/Data' " +
                "binding='webHttpBinding' behaviorConfiguration='rest' contract='LORVIVIO.Statistics.Common.Vertica.ServiceContract.IDataService'/>" +
                "</client></system.serviceModel></configuration>");
            AppDomain domain = AppDomain.CreateDomain("DataClient", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The contract's assembly loads first: the client looks the contract up in the loaded
                // assemblies in their order, and can read the types of none that refers to WPF.
                domain.Load(typeof(IDataService).Assembly.GetName());
                domain.SetData("port", port);
                domain.DoCallBack(() =>
                {
                    IVerticaServer server = new VerticaTestDatabase.OwnPortServer(
                        new StatisticsConfig().DefaultServer.VerticaServer, (int)AppDomain.CurrentDomain.GetData("port"));
                    using (DataClient data = new DataClient(server))
                    {
                        AppDomain.CurrentDomain.SetData("gamers", Describe(data.GetClanMembers("5"))
                            .Concat(Describe(data.SearchForGamer("", new List<TELLAVOPlatform> { TELLAVOPlatform.PS3 }))).ToArray());
                    }
                });
                return (String[])domain.GetData("gamers");
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        /// <summary>
        /// Creates the schema and puts in the two gamers' accounts, clan, submissions and profile stats.
        /// </summary>
        private static void PrepareDatabase(IVerticaServer server)
        {
            using (VerticaConnection conn = VerticaTestDatabase.Open(server))
            {
                Execute(conn, "INSERT INTO socialclub.ClanDesc (Id, Name) VALUES (5, 'Crew')");
                foreach (long account in new long[] { 1, 2 })
                {
                    Execute(conn, "INSERT INTO socialclub.PlayerAccount (AccountId, PlatformId, UserName, SolvitraId, CreatedDate) VALUES (@a, 2, @b, @a, @time)",
                        account, account == 1 ? "alpha" : "beta", Day.AddDays(-10));
                    Execute(conn, "INSERT INTO socialclub.ClanMembers (Id, ClanId, SolvitraId) VALUES (@a, 5, @a)", account);
                }

                String mission = "INSERT INTO gta5_ps3.Telemetry_Gta5_MISSION_OVER (SubmissionId, DateTime, name, r, ts) VALUES (@id, @time, @a, @b, @c)";
                String visit = "INSERT INTO gta5_ps3.Telemetry_Gta5_WEBSITE_VISITED (SubmissionId, DateTime, id, Duration) VALUES (@id, @time, @a, @b)";
                String purchase = "INSERT INTO gta5_ps3.Telemetry_Gta5Online_PURCH (SubmissionId, DateTime, Amount) VALUES (@id, @time, @a)";
                Submit(conn, 1, 1, mission, "A", 1, 100);
                Submit(conn, 2, 2, mission, "A", 0, 50);
                Submit(conn, 3, 1, mission, "B", 0, 30);
                Submit(conn, 4, 2, mission, "B", 3, 10);
                Submit(conn, 5, 1, visit, 7, 2000);
                Submit(conn, 6, 1, visit, 7, 3000);
                Submit(conn, 7, 1, visit, 8, 1000);
                Submit(conn, 8, 2, visit, 7, 4000);
                Submit(conn, 9, 1, purchase, 100);
                Submit(conn, 10, 2, purchase, 200);
                Submit(conn, 11, 2, purchase, 999);

                String stat = "INSERT INTO gta5_ps3.ProfileStats (PlayerAccountId, GamerHandle, StatId, StatName, IntegerValue, LastUpdated) VALUES (@a, @b, @c, @d, @e, @time)";
                Execute(conn, stat, 1, "alpha", 1, "KILLS", 10, Day.AddDays(-1));
                Execute(conn, stat, 1, "alpha", 2, "DEATHS", 5, Day.AddDays(-1));
                Execute(conn, stat, 1, "alpha", 1, "KILLS", 30, Day.AddHours(10));
                Execute(conn, stat, 1, "alpha", 2, "DEATHS", 15, Day.AddHours(10));
                Execute(conn, stat, 2, "beta", 2, "DEATHS", 2, Day.AddDays(-1));
                Execute(conn, stat, 2, "beta", 1, "KILLS", 12, Day.AddHours(11));
                Execute(conn, stat, 2, "beta", 2, "DEATHS", 4, Day.AddHours(11));
            }
        }

        /// <summary>
        /// Puts in submission id of the account, minutes into the account's hour, and its event row
        /// with the values @a, @b and @c.
        /// </summary>
        private static void Submit(VerticaConnection conn, long id, long account, String eventSql, params Object[] values)
        {
            DateTime time = Day.AddHours(9 + account).AddMinutes(id);
            Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5_header (SubmissionId, AccountId, DateTime) VALUES (@id, @a, @time)", id, account, time);
            Execute(conn, eventSql, new Object[] { id }.Concat(values).Concat(new Object[] { time }).ToArray());
        }

        /// <summary>
        /// Runs the SQL with the values as @a, @b, ... and the last value also as @time, the first also as @id.
        /// </summary>
        private static void Execute(VerticaConnection conn, String sql, params Object[] values)
        {
            List<VerticaParameter> parameters = new List<VerticaParameter>();
            if (values.Length > 0)
            {
                parameters.Add(new VerticaParameter("time", values[values.Length - 1]));
                parameters.Add(new VerticaParameter("id", values[0]));
            }
            int first = sql.Contains("@id") ? 1 : 0;
            for (int index = first; index < values.Length; ++index)
                parameters.Add(new VerticaParameter(((char)('a' + index - first)).ToString(), values[index]));
            VerticaTestDatabase.Execute(conn, sql, parameters.ToArray());
        }
    }
}
