/*
 * Two users each export two map sections, and the exports are stored through the statistics
 * service clients of a site started for the call. A report's generation task then runs with
 * RS_TOOLSROOT pointing at the site's root, and the CSV file it writes is read back. Generate owns
 * the site's lifetime and restores the environment variable in its finally block. Export records
 * one finished export per user, with every time scaled by a factor, so the second user's times are
 * exactly twice the first's. The two facts check the comparative layout per user and the weekly
 * averages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Report;
using LORVIVIO.Model.Report.Reports.Map.Exports;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Tests.StatisticsConsole;
using Xunit;

namespace LORVIVIO.Tests.ModelReport
{
    /// <summary>
    /// The map export reports of LORVIVIO.Model run through their generation task against the statistics server's web
    /// server stand-in, started as its own process on a toolsroot copy, after two users' exports of two sections were
    /// stored through its MapExportStat.svc.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MapExportReportTests
    {
        /// <summary>
        /// This is the common start of every export; all section, image build and total times are
        /// offsets from it.
        /// </summary>
        private static readonly DateTime s_start = new DateTime(2001, 2, 7, 10, 0, 0);

        /// <summary>
        /// The class is placed in the same xUnit collection as the other classes that change
        /// RS_TOOLSROOT, so none of them runs at the same time as this one.
        /// </summary>
        [Fact]
        public void ComparativeReportListsEachSectionsTimesPerUser()
        {
            string[] lines = Generate(new ComparativeReport());
            // With factor 1 for the first user and 2 for the second, east exports in 2 and 4
            // minutes, the image builds in 3 and 6, and the whole export takes 10 and 20 minutes,
            // which gives these four rows.
            Assert.Equal(new[] {
                "tb_east - Name,alice,bob",
                "tb_east - Total Time,00:10:00,00:20:00",
                "tb_east - Export Time,00:02:00,00:04:00",
                "tb_east - Build Time,00:03:00,00:06:00",
            }, new ArraySegment<string>(lines, 0, 4));
            Assert.StartsWith("tb_east - Date,", lines[4]);
            // Each section takes five lines: name, total, export, build and date. The west section
            // therefore starts at index 5 and its export time is at index 7, and two sections give
            // 10 lines.
            Assert.Equal("tb_west - Name,alice,bob", lines[5]);
            Assert.Equal("tb_west - Export Time,00:01:00,00:02:00", lines[7]);
            Assert.Equal(10, lines.Length);
        }

        [Fact]
        public void WeeklyComparativeReportAveragesEachSectionsExportsOfTheWeek()
        {
            string[] lines = Generate(new WeeklyComparativeReport());
            // Both exports started in the week of Monday 5 February 2001: the whole exports' times averaged.
            Assert.Equal(3, lines.Length);
            // The "d" format is the current culture's short date pattern, so the header is built
            // with the same formatting as the report for the Monday of the week that holds both
            // exports.
            Assert.StartsWith("Section Name," + new DateTime(2001, 2, 5).ToString("d") + "-", lines[0]);
            // Each section's value is the average of the whole exports' total times: (10 + 20) / 2
            // = 15 minutes. Both sections get the same value because both belong to each export.
            Assert.Equal("tb_east,00:15:00", lines[1]);
            Assert.Equal("tb_west,00:15:00", lines[2]);
        }

        /// <summary>
        /// Stores the exports on a started server and runs the report against it; returns the lines of its file.
        /// </summary>
        private static string[] Generate(CSVReport report)
        {
            // The caller's value is kept so that the finally block can restore it; restoring null
            // removes the variable again.
            string original = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            using (StatisticsSite site = new StatisticsSite())
            {
                try
                {
                    // The variable is set before the configuration below is created, so that the
                    // configuration is built against the site's root.
                    Environment.SetEnvironmentVariable("RS_TOOLSROOT", site.Root);
                    // The sections are stored first because the section stats below refer to them
                    // only by the identifiers 101 and 102, while the report rows show the names
                    // tb_east and tb_west.
                    using (MapSectionClient sections = new MapSectionClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "MapSection.svc")), false))
                    {
                        sections.PutAsset("101", new MapSectionDto { Identifier = "101", Name = "tb_east" });
                        sections.PutAsset("102", new MapSectionDto { Identifier = "102", Name = "tb_west" });
                    }
                    using (MapExportStatClient exports = new MapExportStatClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "MapExportStat.svc")), false))
                    {
                        Export(exports, "alice", 1);
                        Export(exports, "bob", 2);
                    }

                    // The task writes to this file, and the assertions below read it back right
                    // after Execute returns.
                    report.Filename = Path.Combine(site.Root, "report.csv");
                    IConfig config = ConfigFactory.CreateConfig(NullLog.Default);
                    using (ConfigGameView gv = new ConfigGameView())
                    {
                        ((IDynamicReport)report).GenerationTask.Execute(new DynamicReportContext(gv, config));
                    }
                    Assert.True(File.Exists(report.Filename), "The report wrote no file.");
                    return File.ReadAllLines(report.Filename);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("RS_TOOLSROOT", original);
                }
            }
        }

        /// <summary>
        /// One finished export of both sections: east exported in 2 minutes, west in 1, the image built in 3, the
        /// whole export in 10, each times the factor.
        /// </summary>
        private static void Export(MapExportStatClient exports, string user, int factor)
        {
            // The returned DTO carries the Id assigned by the server. That Id ties the section and
            // image stats to this export and is used again for the final update.
            MapExportStatDto export = exports.CreateMapExportStat(new MapExportStatDto
            {
                Start = s_start,
                Username = user,
                MachineName = "builder",
                ExportType = "Everything",
                Platforms = new List<LORVIVIO.Platform.Platform>(),
                SectionNames = new List<string> { "tb_east", "tb_west" },
            });
            string id = export.Id.ToString();
            DateTime at = s_start;
            // The sections run back to back. With factor 2, east runs from start to +4 minutes and
            // west from +4 to +6, so the image build then runs from +6 to +12.
            foreach (KeyValuePair<string, int> section in new Dictionary<string, int> { { "101", 2 }, { "102", 1 } })
            {
                exports.CreateSectionExportStat(id, new SectionExportStatDto
                {
                    MapSectionIdentifier = section.Key, Start = at, End = at.AddMinutes(section.Value * factor), Success = true,
                });
                at = at.AddMinutes(section.Value * factor);
            }
            exports.CreateImageBuildStat(id, new ImageBuildStatDto
            {
                MapSectionIdentifiers = new List<string> { "101", "102" }, Start = at, End = at.AddMinutes(3 * factor), Success = true,
            });
            // The end is set on the returned DTO and sent back through UpdateMapExportStat. This
            // gives a total of 10 or 20 minutes, independent of the section and build times.
            export.End = s_start.AddMinutes(10 * factor);
            export.Success = true;
            exports.UpdateMapExportStat(id, export);
        }
    }
}
