/*
 * Checks the map export statistics service, once through a hosted HTTP endpoint and twice by
 * calling the service object directly. Each test body runs through OwnThread.Run, so it executes
 * on a fresh thread. Each test makes its user name or map section from a new GUID and filters
 * results by it, so its assertions see only rows the test itself made. The Export helper records
 * one finished export. The export has a section export lasting half its seconds and, when asked,
 * an image build lasting a quarter; the weekly and comparative assertions depend on these lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Services;
using Xunit;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// Map export stats kept by the server, over the MariaDB database of the toolsroot's "iis"
    /// statistics server.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MapExportStatServiceTests
    {
        [Fact]
        public void FinishedExportsNameTheirUserAndUpdatesNeedTheirOwnId()
        {
            OwnThread.Run(() =>
            {
                IServer server = GameAssetServiceTests.Server();
                Uri address = GameAssetServiceTests.FreeAddress("MapExportStat.svc");
                // Hosts the service at the free address before any client call; the finally block
                // closes this host even when an assertion fails.
                ServiceHost host = BuildServiceTests.Open<IMapExportStatService>(new MapExportStatService(server), address);
                try
                {
                    using (ChannelFactory<IMapExportStatService> factory = new ChannelFactory<IMapExportStatService>(new BasicHttpBinding(), new EndpointAddress(address)))
                    {
                        IMapExportStatService service = factory.CreateChannel();
                        // A GUID makes the user unique, so the DoesNotContain check below cannot
                        // match a row from another run.
                        string user = "exporter" + Guid.NewGuid().ToString("N");
                        MapExportStatDto export = service.CreateMapExportStat(new MapExportStatDto
                        {
                            Start = DateTime.UtcNow.AddMinutes(-5),
                            Username = user,
                            MachineName = "builder",
                            ExportType = "Everything",
                            Platforms = new List<LORVIVIO.Platform.Platform>(),
                            SectionNames = new List<string>(),
                        });
                        Assert.NotNull(export.Id);
                        // Still running: not yet counted among the users.
                        Assert.DoesNotContain(user, service.GetAllUsers().Items);

                        // Setting End and Success and sending the update is what brings the user
                        // into GetAllUsers, as the next assertion shows.
                        export.End = DateTime.UtcNow;
                        export.Success = true;
                        service.UpdateMapExportStat(export.Id.ToString(), export);
                        Assert.Contains(user, service.GetAllUsers().Items);

                        // An id one past the created export's must be answered with a fault, so an
                        // update has to name the id of its own export.
                        Assert.ThrowsAny<FaultException>(() => service.UpdateMapExportStat((export.Id + 1).ToString(), export));
                    }
                }
                finally
                {
                    host.Close();
                }
            });
        }

        [Fact]
        public void WeeklyStatsKeepEachYearsWeeksApartAndAWeekAcrossNewYearWhole()
        {
            OwnThread.Run(() =>
            {
                MapExportStatService exports = new MapExportStatService(GameAssetServiceTests.Server());
                string section = NewSection("weekly");
                // Wednesday and Friday of the week that starts on Monday 2003-12-29, and the Monday
                // of 2005 whose week of the year has the same number as that Friday's.
                Export(exports, "exporter", new DateTime(2003, 12, 31, 10, 0, 0), 100, section, false);
                // The 2003-12-31 and 2004-01-02 exports share the week from Monday 2003-12-29, so
                // their mean is (100 + 200) / 2 = 150; the 2005 export stands alone at 400.
                Export(exports, "exporter", new DateTime(2004, 1, 2, 10, 0, 0), 200, section, false);
                Export(exports, "exporter", new DateTime(2005, 1, 3, 10, 0, 0), 400, section, false);

                // Flattens each week to (start of week, average export time) pairs for this test's
                // section only, keeping the order in which the service lists the weeks.
                var weeks = exports.GetWeeklyExportStats().Items
                    .SelectMany(week => week.SectionStats.Where(stat => stat.SectionName == section)
                        .Select(stat => Tuple.Create(week.StartOfWeek, stat.AverageExportTime)))
                    .ToList();
                // The newer week is expected first.
                Assert.Equal(new[] { Tuple.Create(new DateTime(2005, 1, 3), 400.0), Tuple.Create(new DateTime(2003, 12, 29), 150.0) }, weeks);
            });
        }

        [Fact]
        public void ComparativeStatsShowEachUsersNewestExportOfASection()
        {
            OwnThread.Run(() =>
            {
                MapExportStatService exports = new MapExportStatService(GameAssetServiceTests.Server());
                string section = NewSection("compared");
                string user = "exporter" + Guid.NewGuid().ToString("N");
                // Both exports are by the same user and section; only the later one, on
                // 2002-03-05, should be reported.
                Export(exports, user, new DateTime(2002, 3, 4, 10, 0, 0), 600, section, true);
                Export(exports, user, new DateTime(2002, 3, 5, 10, 0, 0), 1200, section, true);

                ComparativeExportStatDto stat = Assert.Single(exports.GetComparitiveExportStats().Items, item => item.Username == user);
                Assert.Equal(section, stat.SectionName);
                Assert.Equal(new DateTime(2002, 3, 5, 10, 0, 0), stat.ExportDate);
                // With 1200 seconds the Export helper gives a 600-second section export (1200 / 2)
                // and a 300-second image build (1200 / 4), which ExportTime and BuildTime must
                // match.
                Assert.Equal(TimeSpan.FromSeconds(1200), stat.TotalTime);
                Assert.Equal(TimeSpan.FromSeconds(600), stat.ExportTime);
                Assert.Equal(TimeSpan.FromSeconds(300), stat.BuildTime);
            });
        }

        /// <summary>
        /// Stores a map section of a new name and returns its name, which is also its identifier.
        /// </summary>
        private static string NewSection(string prefix)
        {
            string name = prefix + Guid.NewGuid().ToString("N");
            // Identifier equals Name, so callers can pass the returned name wherever a
            // MapSectionIdentifier is wanted.
            new MapSectionService(GameAssetServiceTests.Server()).PutAsset(name, new MapSectionDto { Identifier = name, Name = name });
            return name;
        }

        /// <summary>
        /// Stores a successful export of the given type and length that exports the section, with an image build
        /// when asked for.
        /// </summary>
        private static void Export(MapExportStatService exports, string user, DateTime start, int seconds, string section, bool imageBuild)
        {
            MapExportStatDto export = MapExportReportTests.NewExport(exports, user, start);
            // seconds / 2 is integer division, so an odd length rounds the section's end down to a
            // whole second; for example 101 gives 50.
            exports.CreateSectionExportStat(export.Id.ToString(), new SectionExportStatDto { MapSectionIdentifier = section, Start = start, End = start.AddSeconds(seconds / 2), Success = true });
            if (imageBuild)
            {
                exports.CreateImageBuildStat(export.Id.ToString(), new ImageBuildStatDto { MapSectionIdentifiers = new List<string> { section }, Start = start, End = start.AddSeconds(seconds / 4), Success = true });
            }
            // The export is ended only after its section and build stats are stored under its id;
            // as the first test shows, finishing it is what makes it count.
            export.End = start.AddSeconds(seconds);
            export.Success = true;
            exports.UpdateMapExportStat(export.Id.ToString(), export);
        }
    }
}
