/*
 * Runs the Vertica reports through a hosted report service against freshly recreated schemas. Each
 * test takes the configured Vertica server moved to a free port and recreates the empty schemas
 * through VerticaTestDatabase.Open. Most tests then insert header and event rows with Submit, and
 * only after that host the service and call RunReport through the client handed to their action.
 * Expected values are worked out from the inserted rows, with every time counted in minutes after
 * 10:00 on Day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.Online;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Service;
using LORVIVIO.TELLAVO;
using LORVIVIO.Tests.Configuration;
using Vertica.Data.VerticaClient;
using Xunit;

namespace LORVIVIO.Tests.VerticaServices
{
    /// <summary>
    /// The Vertica reports, run through the hosted report service, against the tables of the
    /// service's schema: every report on the empty schema (as the web server stand-in hosts the
    /// service), and the weather, earnings, mission participant, betting, vehicle distance and hourly cash reports
    /// on rows the test puts in.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class VerticaReportSchemaTests
    {
        /// <summary>
        /// Every report window and row time is built from this day: parameters span Day to
        /// Day.AddDays(1), and Submit places rows at 600 + minutes after its midnight, so minute 0
        /// is 10:00.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2020, 1, 1);

        /// <summary>
        /// A report passes if the service raises no FaultException when it runs with parameters
        /// built by their default constructor and then completed by Fill.
        /// </summary>
        [Fact]
        public void EveryReportRunsOnTheEmptySchema()
        {
            OwnThread.Run(() =>
            {
                Assert.NotNull(ToolsRoot.Config);
                // Wraps the configured server so the hosted service listens on a free port, while
                // the database settings pass through unchanged.
                IVerticaServer server = VerticaTestDatabase.OwnPort(new StatisticsConfig().DefaultServer.VerticaServer);
                // Opens only to drop and recreate the schemas, then disposes the connection at
                // once, so every report meets empty tables.
                using (VerticaTestDatabase.Open(server)) { }

                List<String> failures = new List<String>();
                // The web server stand-in hosts the report service with its own settings (the leaderboard versions).
                VerticaTestDatabase.WithReportService(server, client =>
                {
                    // Report types are found by reflection, so a newly added report is run without
                    // changing this test; abstract types are skipped because they cannot be
                    // instantiated.
                    foreach (Type type in typeof(ReportService).Assembly.GetTypes()
                        .Where(t => !t.IsAbstract && typeof(IVerticaReport).IsAssignableFrom(t)))
                    {
                        // The true argument lets Activator use a non-public parameterless
                        // constructor.
                        IVerticaReport report = (IVerticaReport)Activator.CreateInstance(type, true);
                        Type baseType = type;
                        // Walks up from the report type to the first type with exactly two generic
                        // arguments, and takes its second argument as the report's parameter type.
                        while (baseType.GetGenericArguments().Length != 2)
                            baseType = baseType.BaseType;
                        // The parameter type needs a public parameterless constructor; Fill then
                        // sets the dates, platforms and other values that an empty instance lacks.
                        Object parameters = Activator.CreateInstance(baseType.GetGenericArguments()[1]);
                        Fill(parameters);
                        try
                        {
                            // Only the report name and the parameter object go to the service; the
                            // result is not checked, only that the call returns.
                            client.RunReport(report.Name, parameters);
                        }
                        catch (FaultException ex)
                        {
                            // Each fault is collected instead of asserted at once, so one run
                            // lists every failing report; exceptions other than FaultException are
                            // not caught and end the test at the first one.
                            failures.Add(report.Name + ": " + ex.Message);
                        }
                    }
                });
                Assert.Empty(failures);
            });
        }

        [Fact]
        public void WeatherEarningsAndMissionParticipantsAreComputedFromRows()
        {
            OwnThread.Run(() =>
            {
                Assert.NotNull(ToolsRoot.Config);
                IVerticaServer server = VerticaTestDatabase.OwnPort(new StatisticsConfig().DefaultServer.VerticaServer);
                // The connection is disposed before the report service is hosted, so all inserts
                // are done before any report reads them.
                using (VerticaConnection conn = VerticaTestDatabase.Open(server))
                {
                    // Session 7 is hosted at 10:00; the weather changes at 10:30 and 11:30.
                    Submit(conn, 1, 1, 0, 7, 0, "INSERT INTO gta5_ps3.Telemetry_Gta5Debug_SESSION_HOSTED (SubmissionId, DateTime, SessionType) VALUES (@id, @time, 0)");
                    // Each Submit writes a header row with the given account, match, session and
                    // minute, then an event row with the same SubmissionId; submissions 2 and 3
                    // come from accounts 1 and 2, both in session 7.
                    Submit(conn, 2, 1, 0, 7, 30, "INSERT INTO gta5_ps3.Telemetry_Gta5Debug_WEATHER (SubmissionId, DateTime, PreviousType) VALUES (@id, @time, 0)");
                    Submit(conn, 3, 2, 0, 7, 90, "INSERT INTO gta5_ps3.Telemetry_Gta5Debug_WEATHER (SubmissionId, DateTime, PreviousType) VALUES (@id, @time, 0)");
                    // Gamer 1 earns 100 in bets and 25 picked up, gamer 2 earns 50 in bets; gamer 1 gives 10.
                    String earn = "INSERT INTO gta5_ps3.Telemetry_Gta5Online_EARN (SubmissionId, DateTime, Action, Amount) VALUES (@id, @time, @a, @b)";
                    // @a binds the action and @b the amount, so BETS totals 100 + 50 = 150 over
                    // two rows from two accounts.
                    Submit(conn, 11, 1, 0, 0, 5, earn, "BETS", 100);
                    Submit(conn, 12, 2, 0, 0, 6, earn, "BETS", 50);
                    Submit(conn, 13, 1, 0, 0, 7, earn, "PICKUP", 25);
                    Submit(conn, 14, 1, 0, 0, 8, "INSERT INTO gta5_ps3.Telemetry_Gta5Online_GIVE (SubmissionId, DateTime, Amount, ToUserId) VALUES (@id, @time, @b, 99)", null, 10);
                    // Match 5 of mission M1: gamer 1 passes it, gamer 2 fails it.
                    String job = "INSERT INTO gta5_ps3.Telemetry_Gta5_JOB (SubmissionId, DateTime, PublicContentId, MatchType, Result) VALUES (@id, @time, 'M1', 0, @b)";
                    // Both job rows belong to match 5, at minutes 20 and 21; @b sets Result to 0
                    // for gamer 1 and 2 for gamer 2.
                    Submit(conn, 21, 1, 5, 0, 20, job, null, 0);
                    Submit(conn, 22, 2, 5, 0, 21, job, null, 2);
                    // Gamer 1 bets 40 on match 5.
                    Submit(conn, 23, 1, 5, 0, 19, "INSERT INTO gta5_ps3.Telemetry_Gta5_TELLAVO_BET (SubmissionId, DateTime, Amount) VALUES (@id, @time, @b)", null, 40);
                    // Gives M1 a metadata row; the mission-filtered betting report further down
                    // joins to this row.
                    VerticaTestDatabase.Execute(conn, "INSERT INTO ugc.gta5mission_metadata (PublicContentId, CreatedDate) VALUES ('M1', '2019-12-01')");
                }

                VerticaTestDatabase.WithReportService(server, client =>
                {
                    TelemetryParams parameters = new TelemetryParams { StartDate = Day, EndDate = Day.AddDays(1) };
                    // Only PS3 is asked for, which matches the schema the rows were written to.
                    parameters.Platforms.Add(TELLAVOPlatform.PS3);

                    // 30 minutes from the session's start, then 60 from the first change.
                    WeatherStat weather = Assert.Single((List<WeatherStat>)client.RunReport(ReportNames.WeatherReport, parameters));
                    // The session start at minute 0 and the weather changes at minutes 30 and 90
                    // give two intervals of 30 and 60 minutes: SampleSize 2, and AvgDuration (30 +
                    // 60) / 2 = 45 minutes, given in seconds as 2700.
                    Assert.Equal(2u, weather.SampleSize);
                    Assert.Equal(45 * 60.0, weather.AvgDuration);

                    List<TransactionStat> earnings = (List<TransactionStat>)client.RunReport(ReportNames.MPEarningsReport, parameters);
                    TransactionStat bets = earnings.Single(item => item.Name == "BETS");
                    Assert.Equal(150m, bets.Amount);
                    Assert.Equal(2m, bets.Count);
                    Assert.Equal(2u, bets.UniqueGamers);
                    // PICKUP and GIVE each come from one row; GIVE_JOB has no row, yet it is still
                    // returned with amount 0.
                    Assert.Equal(25m, earnings.Single(item => item.Name == "PICKUP").Amount);
                    Assert.Equal(10m, earnings.Single(item => item.Name == "GIVE").Amount);
                    Assert.Equal(0m, earnings.Single(item => item.Name == "GIVE_JOB").Amount);

                    MissionParticipantStats missions = (MissionParticipantStats)client.RunReport(ReportNames.MissionParticipantReport, parameters);
                    // The two job rows of match 5 come from two accounts, which yields the
                    // two-player group alongside the group for any player count.
                    Assert.Equal(new[] { "Any Player Count", "2 Players" }, missions.ParticipantStats.Select(item => item.Name));
                    foreach (MissionParticipantStat stat in missions.ParticipantStats)
                    {
                        MissionParticipantMissionStat mission = Assert.Single(stat.MissionResultStats);
                        Assert.Equal("M1", mission.PublicContentId);
                        // In each group, M1 was performed twice: passed once with Result 0 and
                        // failed once with Result 2.
                        Assert.Equal(new ulong[] { 2, 1, 1 }, new[] { mission.TimesPerformed, mission.TimesPassed, mission.TimesFailed });
                    }

                    // The bet falls in the quarter hour of its match's job, 10:20.
                    MPBettingParams betting = new MPBettingParams { StartDate = Day, EndDate = Day.AddDays(1), GroupMode = DateTimeGroupMode.Minutes15 };
                    betting.Platforms.Add(TELLAVOPlatform.PS3);
                    HistoricalBettingStat bet = Assert.Single(((HistoricalBettingStats)client.RunReport(ReportNames.MPBettingReport, betting)).Values);
                    // 615 minutes is 10:15, the start of the 15-minute interval that holds minutes
                    // 19 and 20 after 10:00.
                    Assert.Equal(Day.AddMinutes(615), bet.StartInterval);
                    Assert.Equal(40m, bet.AmountBet);

                    // A mission filter joins the bets to the mission's metadata: the bet's match has a job of M1.
                    betting.UGCIdentifiers.Add("M1");
                    Assert.Equal(1UL, Assert.Single(((HistoricalBettingStats)client.RunReport(ReportNames.NewBettingReport, betting)).Rakes).Value);

                    // Bets are bucketed by the size asked for: 40 falls in the bucket from 25.
                    MPAverageBetCountParams averageBets = new MPAverageBetCountParams { StartDate = Day, EndDate = Day.AddDays(1), BucketSize = 25 };
                    averageBets.Platforms.Add(TELLAVOPlatform.PS3);
                    // With BucketSize 25, the single bet of 40 lands in the bucket [25, 50), so
                    // BucketMin is 25.
                    Assert.Equal(25.0, Assert.Single((List<AverageBetStat>)client.RunReport(ReportNames.MPAverageBetCountReport, averageBets)).BucketMin);

                    // With no platform asked for, no gamer is counted.
                    Assert.Equal(0L, ((HistoricalConcurrentUserStats)client.RunReport(ReportNames.ConcurrentUsersReport,
                        new HistoricalTelemetryParams { StartDate = Day, EndDate = Day.AddDays(1) })).UniqueGamers);
                });
            });
        }

        [Fact]
        public void VehicleDistancesAreReadForTheListedVehicles()
        {
            OwnThread.Run(() =>
            {
                Assert.NotNull(ToolsRoot.Config);
                IVerticaServer server = VerticaTestDatabase.OwnPort(new StatisticsConfig().DefaultServer.VerticaServer);
                using (VerticaConnection conn = VerticaTestDatabase.Open(server))
                {
                    // Gamer 1 drives vehicle 1 for 5 and vehicle 2, which the report is not asked about, for 7.
                    String drive = "INSERT INTO gta5_ps3.Telemetry_Gta5_VEHICLE_DIST_DRIVEN (SubmissionId, DateTime, name, dist) VALUES (@id, @time, @b, @a)";
                    // The @a and @b arguments are the other way round from the column order here:
                    // 5.0 goes to dist through @a, and 1 goes to name through @b.
                    Submit(conn, 1, 1, 0, 0, 0, drive, 5.0, 1);
                    Submit(conn, 2, 1, 0, 0, 1, drive, 7.0, 2);
                }

                VerticaTestDatabase.WithReportService(server, client =>
                {
                    VehicleTelemetryParams parameters = new VehicleTelemetryParams { StartDate = Day, EndDate = Day.AddDays(1) };
                    parameters.Platforms.Add(TELLAVOPlatform.PS3);
                    parameters.Vehicles.Add(1, VehicleCategory.Car);
                    // Vehicles maps vehicle 1 to Car, so exactly one Car category comes back, with
                    // 5.0 and a single per-vehicle entry of hash 1; vehicle 2's 7.0 is not
                    // counted.
                    VehicleCategoryUsageStat cars = Assert.Single((List<VehicleCategoryUsageStat>)client.RunReport(ReportNames.VehicleDistanceDrivenReport, parameters));
                    Assert.Equal(VehicleCategory.Car, cars.Category);
                    Assert.Equal(5.0, cars.DistanceDriven);
                    Assert.Equal(1u, Assert.Single(cars.PerVehicleStats).Hash);
                });
            });
        }

        /// <summary>
        /// Two kinds of earning that must not count: action 'DEBUG' at the submission's own time,
        /// or action 'JOB' at a time ten minutes before the test day begins.
        /// </summary>
        [Theory]
        [InlineData("'DEBUG'", "@time")]
        [InlineData("'JOB'", "'2019-12-31 23:50:00'")]
        public void HourlyCashCountsCharactersOnlyInTheHoursOfTheCashRows(String action, String time)
        {
            OwnThread.Run(() =>
            {
                Assert.NotNull(ToolsRoot.Config);
                IVerticaServer server = VerticaTestDatabase.OwnPort(new StatisticsConfig().DefaultServer.VerticaServer);
                using (VerticaConnection conn = VerticaTestDatabase.Open(server))
                {
                    // Gamer 1 earns 100 in the first hour of play; an earning in the third hour is
                    // left out of the cash: a debug one, or one made before the day.
                    Submit(conn, 1, 1, 0, 0, 0, "INSERT INTO gta5_ps3.Telemetry_Gta5Online_EARN (SubmissionId, DateTime, Action, Amount, PlayingTime) VALUES (@id, @time, 'JOB', 100, 1800000)");
                    // The action and time strings are pasted into the SQL text, not bound, so each
                    // must be a valid SQL literal or a parameter name such as @time.
                    Submit(conn, 2, 1, 0, 0, 1, "INSERT INTO gta5_ps3.Telemetry_Gta5Online_EARN (SubmissionId, DateTime, Action, Amount, PlayingTime) VALUES (@id, " + time + ", " + action + ", 5000, 9000000)");
                }

                VerticaTestDatabase.WithReportService(server, client =>
                {
                    MPHourlyCashParams parameters = new MPHourlyCashParams { StartDate = Day, EndDate = Day.AddDays(1) };
                    parameters.Platforms.Add(TELLAVOPlatform.PS3);
                    // A single row for hour 0 shows that the excluded earning produced no row for
                    // hour 2 at all; CharacterCount 1 counts gamer 1 once.
                    HourlyCashStat hour = Assert.Single((List<HourlyCashStat>)client.RunReport(ReportNames.MPHourlyCashReport, parameters));
                    Assert.Equal(0u, hour.GameplayHour);
                    Assert.Equal(100m, hour.CashEarned);
                    Assert.Equal(1UL, hour.CharacterCount);
                });
            });
        }

        /// <summary>
        /// Puts in a submission of a gamer's account in a match and session, minutes after 10:00 on
        /// the test day, and its event row; @a and @b are the event's values.
        /// </summary>
        private static void Submit(VerticaConnection conn, long id, long account, long mid, long session, int minutes,
            String eventSql, Object a = null, Object b = null)
        {
            // Built as a function so each of the two statements gets its own parameter objects; a
            // null a becomes an empty string and a null b becomes 0.
            Func<VerticaParameter[]> values = () => new[]
            {
                new VerticaParameter("id", id), new VerticaParameter("account", account), new VerticaParameter("mid", mid),
                new VerticaParameter("session", session), new VerticaParameter("time", Day.AddMinutes(600 + minutes)),
                new VerticaParameter("a", a ?? String.Empty), new VerticaParameter("b", b ?? 0)
            };
            // The header row goes in first, with mp set to 1; the event row written next shares
            // its SubmissionId and time.
            VerticaTestDatabase.Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5_header (SubmissionId, AccountId, mid, SessionId, mp, DateTime) " +
                "VALUES (@id, @account, @mid, @session, 1, @time)", values());
            VerticaTestDatabase.Execute(conn, eventSql, values());
        }

        /// <summary>
        /// A day on every platform, and the values each report requires.
        /// </summary>
        private static void Fill(Object parameters)
        {
            // Dates are set only when the parameters are PerUserParams; other types keep whatever
            // dates their constructor gives.
            PerUserParams perUser = parameters as PerUserParams;
            if (perUser != null)
            {
                perUser.StartDate = Day;
                perUser.EndDate = Day.AddDays(1);
            }
            // Looked up by name, so any parameter type with a public Platform property gets PS3,
            // whatever its base type.
            PropertyInfo platform = parameters.GetType().GetProperty("Platform");
            if (platform != null)
                platform.SetValue(parameters, TELLAVOPlatform.PS3);
            TelemetryParams telemetry = parameters as TelemetryParams;
            // Telemetry parameters get all four platforms; other per-user parameters get one gamer
            // handle on PS3 instead.
            if (telemetry != null)
                telemetry.Platforms.AddRange(new[] { TELLAVOPlatform.PS3, TELLAVOPlatform.Xbox360, TELLAVOPlatform.SocialClub, TELLAVOPlatform.Win });
            else if (perUser != null)
                perUser.GamerHandlePlatformPairs.Add(Tuple.Create("gamer", TELLAVOPlatform.PS3));
            // Each remaining check adds the single entry a report needs: a vehicle, a weapon mod
            // hash, a cash amount, a build, a stat name with an aggregate function, or a stat name
            // with a sample interval.
            if (parameters is VehicleTelemetryParams)
                ((VehicleTelemetryParams)parameters).Vehicles.Add(1, VehicleCategory.Car);
            if (parameters is WeaponModPurchaseParams)
                ((WeaponModPurchaseParams)parameters).WeaponModHashes.Add(1);
            if (parameters is CashPurchaseParams)
                ((CashPurchaseParams)parameters).ValidAmounts.Add(1);
            if (parameters is ClipUsageParams)
                ((ClipUsageParams)parameters).Builds.Add(1);
            if (parameters is AggregateProfileStatParams)
            {
                ((AggregateProfileStatParams)parameters).StatNames = new List<String> { "STAT" };
                ((AggregateProfileStatParams)parameters).AggregateFunction = "SUM";
            }
            if (parameters is HistoricalProfileStatParams)
            {
                ((HistoricalProfileStatParams)parameters).StatNames.Add("STAT");
                ((HistoricalProfileStatParams)parameters).SampleIntervalMinutes = 60;
            }
        }
    }
}
