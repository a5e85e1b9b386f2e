/*
 * Drives the statistics console end to end against a StatisticsSite. Each test prepares export
 * files under the site's root, sends newline-separated commands through RunConsole, and checks the
 * stored rows with site.Count or reads them back through the build service's WCF client.
 * SyncTestbed is the shared first step: it syncs the asset tables before any stats, so the stat
 * syncs that follow find their levels, sections and archetypes. AddToTestbedSection edits the
 * testbed section's XML in place, so it must run before the sync that should see the change. Every
 * test makes its own site inside a using block and picks a random numeric build identifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Tests.StatsServer;
using MySql.Data.MySqlClient;
using Xunit;

namespace LORVIVIO.Tests.StatisticsConsole
{
    /// <summary>
    /// The console's per-build stats of the testbed level, stored on the started server and read back through the
    /// build service's client.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class SyncStatsTests
    {
        /// <summary>
        /// Syncs the testbed's assets and the stats of a new build whose asset stats flag is set.
        /// </summary>
        internal static string SyncTestbed(StatisticsSite site, string build)
        {
            // The commands run in one console session, in this order. Assets come first, then
            // build-flag, which makes the build and sets its flag (the last test shows that a
            // refused flag leaves no build). Then the stats follow: levels, then map hierarchies,
            // then archetypes. Archetype stats hang off a section's stat, so MAPHIERARCHIES has to
            // come before ARCHETYPES. The console log is returned so that callers can search it or
            // print it when an assertion fails.
            return site.RunConsole("sync-assets LEVELS\nsync-assets MAPSECTIONS\nsync-assets ARCHETYPES\n" +
                "build-flag " + build + " ASSETSTATS true\n" +
                "sync-stats LEVELS " + build + "\nsync-stats MAPHIERARCHIES " + build + "\nsync-stats ARCHETYPES " + build + "\n");
        }

        /// <summary>
        /// Runs the full testbed sync, then checks three things: the build's flag, a texture
        /// reached through a bench archetype's shader, and the Platform enum table.
        /// </summary>
        [Fact]
        public void SyncedStatsOfTheTestbedAreServedByTheBuildService()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    // Next(1000, 100000) gives a value from 1000 to 99999, sent as its decimal
                    // string, e.g. "48213".
                    string build = new Random().Next(1000, 100000).ToString();
                    string log = SyncTestbed(site, build);
                    // A case-sensitive substring check: any lowercase "exception" anywhere in the
                    // console output fails the test.
                    Assert.DoesNotContain("exception", log);

                    // The client talks to Build.svc relative to the site's address over a plain
                    // BasicHttpBinding.
                    using (BuildClient builds = new BuildClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "Build.svc")), false))
                    {
                        // HasAssetStats is true only because SyncTestbed sent "build-flag <build>
                        // ASSETSTATS true". The log is passed as the failure message.
                        Assert.True(builds.GetByIdentifier(build).HasAssetStats, log);

                        // The bench's stats carry its shader with the texture it uses, by file.
                        string level = OneAtATime.ComputeHash("testbed").ToString();
                        // The level and the archetype are addressed by the decimal string and the
                        // uint of OneAtATime hashes of their names. Only the Shaders stat is
                        // requested, so the other stat lists are not filled.
                        List<ArchetypeStatDto> stats = builds.GetMultipleArchetypeStats(build, level, new StreamableStatFetchDto(
                            new List<uint> { OneAtATime.ComputeHash("tb_bench") }, new List<StreamableStat> { StreamableMapArchetypeStat.Shaders }));
                        // Assert.Single requires exactly one stat back, and IsAssignableFrom
                        // requires it to be the map archetype kind, which carries Shaders.
                        MapArchetypeStatDto bench = Assert.IsAssignableFrom<MapArchetypeStatDto>(Assert.Single(stats));
                        // The bench must have exactly one shader, and that shader exactly one
                        // texture stat. The type is written with its full namespace so the name
                        // resolves to the GameAssetStats DTO.
                        LORVIVIO.Statistics.Common.Dto.GameAssetStats.TextureStatDto texture = Assert.Single(Assert.Single(bench.Shaders).TextureStats);
                        // The stored filename is the lowercase, forward-slash form rooted at
                        // x:/project.
                        Assert.Equal("x:/project/assets/maps/textures/tb_bench_d.tif", texture.Filename);
                    }

                    // The enum tables hold every platform, under its name.
                    Assert.Equal(Enum.GetValues(typeof(LORVIVIO.Platform.Platform)).Cast<object>().Distinct().Count(), site.Count("Platform"));
                }
            });
        }

        /// <summary>
        /// Adds to the testbed section's export data of the site's tools folder: after the given element, the given
        /// lines.
        /// </summary>
        private static void AddToTestbedSection(StatisticsSite site, string after, string lines)
        {
            // The file belongs to the site's own copy of the tools folder, so editing it touches
            // no other site.
            string file = Path.Combine(site.Root, "project", "assets", "export", "levels", "testbed", "testbed_01.xml");
            string text = File.ReadAllText(file);
            // Checked first because Replace would silently change nothing if the anchor text were
            // missing.
            Assert.Contains(after, text);
            // Replace acts on every occurrence of the anchor, so the lines are inserted after each
            // one. The anchors used here are expected to occur once.
            File.WriteAllText(file, text.Replace(after, after + lines));
        }

        /// <summary>
        /// Adds two attributes to the testbed container, then syncs MAPSECTIONS twice. The second
        /// sync must leave the same number of attribute and aggregate rows, not double them.
        /// </summary>
        [Fact]
        public void MapSectionStatsAreStoredAndASecondSyncReplacesThem()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    // Two attribute elements go in, so exactly two MapSectionAttributeStat rows
                    // are expected after the sync.
                    AddToTestbedSection(site, "class=\"Container\" guid=\"22222222-0000-0000-0000-0000000000ff\">",
                        "<attributes><attribute name=\"Streaming extents\" type=\"float\" value=\"250\"/><attribute name=\"Milo\" type=\"bool\" value=\"false\"/></attributes>");
                    string build = new Random().Next(1000, 100000).ToString();
                    // The map section stats depend on the assets and the build made here, so this
                    // sync runs before the separate MAPSECTIONS command.
                    SyncTestbed(site, build);

                    string log = site.RunConsole("sync-stats MAPSECTIONS " + build + "\n");
                    Assert.DoesNotContain("exception", log);
                    // Exactly one section stat row carries 'artist' as its last export user.
                    Assert.Equal(1, site.Count("MapSectionStat", "LastExportUser = 'artist'"));
                    Assert.Equal(2, site.Count("MapSectionAttributeStat"));
                    // The aggregate count is not fixed by this test. It is remembered so that the
                    // second sync can be compared against it.
                    long aggregates = site.Count("MapSectionAggregateStat");
                    Assert.True(aggregates > 0, log);

                    // The section's lists are replaced: their old rows go.
                    log = site.RunConsole("sync-stats MAPSECTIONS " + build + "\n");
                    Assert.DoesNotContain("exception", log);
                    Assert.Equal(2, site.Count("MapSectionAttributeStat"));
                    // If the second sync appended instead of replacing, the counts would be 4
                    // attributes and twice the remembered aggregates.
                    Assert.Equal(aggregates, site.Count("MapSectionAggregateStat"));
                }
            });
        }

        [Fact]
        public void SpawnPointsOfTheLevelsScenarioAndOfTheArchetypesAreStored()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    // The scenario folder sits beside the section's XML under levels/testbed and
                    // is created before the sync reads it.
                    string scenario = Path.Combine(site.Root, "project", "assets", "export", "levels", "testbed", "scenario");
                    Directory.CreateDirectory(scenario);
                    // Two points are written, and only the smoking point has availableInMpSp. That
                    // single point is the 1 expected for AvailabilityModeId.
                    File.WriteAllText(Path.Combine(scenario, "testbed_points.xml"), "<CScenarioPointRegion><Points><MyPoints>" +
                        "<Item><vPositionAndDirection x='12' y='22' z='0' w='0'/><spawnType>WORLD_HUMAN_SMOKING</spawnType>" +
                        "<availableInMpSp>Multiplayer_And_Singleplayer</availableInMpSp></Item>" +
                        "<Item><vPositionAndDirection x='31' y='6' z='0' w='0'/><spawnType>PROP_HUMAN_SEAT_BENCH</spawnType></Item>" +
                        "</MyPoints></Points></CScenarioPointRegion>");
                    // Two SpawnPoint 2dfx objects are inserted as children right after the closing
                    // boundingbox anchor. They give the archetype its two spawn points.
                    AddToTestbedSection(site, "<max x=\"1\" y=\"0.5\" z=\"1\"/></boundingbox>", "<children>" +
                        "<object name='tb_bench_seat_l' class='Gta2dfx' attr_class='Gta 2dfx SpawnPoint' guid='22222222-0000-0000-0000-000000000011'>" +
                        "<transform><node><position x='29.5' y='5' z='0.5'/></node></transform></object>" +
                        "<object name='tb_bench_seat_r' class='Gta2dfx' attr_class='Gta 2dfx SpawnPoint' guid='22222222-0000-0000-0000-000000000012'>" +
                        "<transform><node><position x='30.5' y='5' z='0.5'/></node></transform></object></children>");
                    string build = new Random().Next(1000, 100000).ToString();
                    SyncTestbed(site, build);

                    // SPAWNPOINTS runs after SyncTestbed so that the level and archetype stats it
                    // links to already exist.
                    string log = site.RunConsole("sync-stats SPAWNPOINTS " + build + "\n");
                    Assert.DoesNotContain("exception", log);
                    // The two scenario points are tied to the level stat.
                    Assert.Equal(2, site.Count("SpawnPointStat", "LevelStatId IS NOT NULL"));
                    Assert.Equal(1, site.Count("SpawnPointStat", "SpawnType = 'WORLD_HUMAN_SMOKING' AND AvailabilityModeId IS NOT NULL"));
                    // The two seat objects are tied to the archetype stat, separately from the
                    // level's points.
                    Assert.Equal(2, site.Count("SpawnPointStat", "ArchetypeStatId IS NOT NULL"));
                }
            });
        }

        /// <summary>
        /// Runs clip dictionary and cutscene syncs without SyncTestbed, then checks the stored rows
        /// and the console's application log file.
        /// </summary>
        [Fact]
        public void ClipDictionaryAndCutsceneStatsAreStoredAndTheRunIsLoggedToItsEnd()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    string assets = Path.Combine(site.Root, "project", "assets");
                    // Stats are expected for clip dictionaries found under
                    // export/anim/clipmax/props.
                    string clipmax = Path.Combine(assets, "export", "anim", "clipmax", "props");
                    Directory.CreateDirectory(clipmax);
                    // The processed cutscene folder is created empty so that the CUTSCENES sync
                    // has a folder to read.
                    Directory.CreateDirectory(Path.Combine(assets, "processed", "anim", "cutscene"));
                    string walk = Path.Combine(assets, "export", "anim", "ingame", "testbed", "move_walk.icd.zip");
                    // The same walk dictionary is copied under two prop_ names, so both stored
                    // dictionaries have the walk file's clip count, checked as 2.
                    File.Copy(walk, Path.Combine(clipmax, "prop_bench.icd.zip"));
                    File.Copy(walk, Path.Combine(clipmax, "prop_chair.icd.zip"));
                    // No asset sync runs here. build-flag in the same console session makes the
                    // build.
                    string build = new Random().Next(1000, 100000).ToString();

                    // RunConsole checks that the console ends with exit code 0.
                    string log = site.RunConsole("build-flag " + build + " ASSETSTATS true\nsync-stats CLIPDICTIONARIES " + build +
                        "\nsync-stats CUTSCENES " + build + "\n");
                    // Checked after RunConsole has already required exit code 0.
                    Assert.DoesNotContain("exception", log);
                    // The C# literal "prop\\_%" reaches SQL as prop\_%. The escaped underscore
                    // matches only a literal underscore, so exactly the two copied prop_
                    // dictionaries are counted.
                    Assert.Equal(2, site.Count("ClipDictionaryStat", "ClipCount = 2 AND ClipDictionaryId IN (SELECT Id FROM ClipDictionary WHERE Name LIKE 'prop\\_%')"));
                    // Any cutscene row is enough: the test does not fix how many there are.
                    Assert.True(site.Count("Cutscene") > 0, log);

                    // The application log holds the whole run, though the content tree initialises logging again.
                    string applicationLog = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(site.Root, "logs"),
                        "LORVIVIO.Statistics.Console.*.ulog", SearchOption.AllDirectories)));
                    // The first sync's message is present.
                    Assert.Contains("Syncing Clip Dictionary Stats for Build", applicationLog);
                    // The second sync's message is present.
                    Assert.Contains("Syncing Cutscene Stats for Build", applicationLog);
                    // The final shutdown message shows that the log kept being written to its end.
                    Assert.Contains("Shutting down Statistics Console", applicationLog);
                }
            });
        }

        /// <summary>
        /// A flag value other than true or false must be rejected, and the rejection must leave no
        /// build behind.
        /// </summary>
        [Fact]
        public void BuildFlagWithAValueOtherThanTrueOrFalseIsRefusedBeforeTheBuildIsMade()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    string build = new Random().Next(1000, 100000).ToString();
                    string log = site.RunConsole("build-flag " + build + " ASSETSTATS yes\n");
                    // The console reports the rejected value verbatim in parentheses.
                    Assert.Contains("Invalid value argument (yes)", log);

                    using (BuildClient builds = new BuildClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "Build.svc")), false))
                    {
                        // Whether an unknown build faults or comes back null, made stays null. The
                        // catch swallows the fault so that only a returned build fails the test.
                        BuildDto made = null;
                        try
                        {
                            made = builds.GetByIdentifier(build);
                        }
                        catch (Exception)
                        {
                        }
                        Assert.Null(made);
                    }
                }
            });
        }
    }
}
