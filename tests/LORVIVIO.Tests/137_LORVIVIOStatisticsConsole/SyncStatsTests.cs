using System;
using System.Collections.Generic;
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
            return site.RunConsole("sync-assets LEVELS\nsync-assets MAPSECTIONS\nsync-assets ARCHETYPES\n" +
                "build-flag " + build + " ASSETSTATS true\n" +
                "sync-stats LEVELS " + build + "\nsync-stats MAPHIERARCHIES " + build + "\nsync-stats ARCHETYPES " + build + "\n");
        }

        [Fact]
        public void SyncedStatsOfTheTestbedAreServedByTheBuildService()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    string build = new Random().Next(1000, 100000).ToString();
                    string log = SyncTestbed(site, build);
                    Assert.DoesNotContain("exception", log);

                    using (BuildClient builds = new BuildClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "Build.svc")), false))
                    {
                        Assert.True(builds.GetByIdentifier(build).HasAssetStats, log);

                        // The bench's stats carry its shader with the texture it uses, by file.
                        string level = OneAtATime.ComputeHash("testbed").ToString();
                        List<ArchetypeStatDto> stats = builds.GetMultipleArchetypeStats(build, level, new StreamableStatFetchDto(
                            new List<uint> { OneAtATime.ComputeHash("tb_bench") }, new List<StreamableStat> { StreamableMapArchetypeStat.Shaders }));
                        MapArchetypeStatDto bench = Assert.IsAssignableFrom<MapArchetypeStatDto>(Assert.Single(stats));
                        LORVIVIO.Statistics.Common.Dto.GameAssetStats.TextureStatDto texture = Assert.Single(Assert.Single(bench.Shaders).TextureStats);
                        Assert.Equal("x:/project/assets/maps/textures/tb_bench_d.tif", texture.Filename);
                    }

                    // The enum tables hold every platform, under its name.
                    Assert.Equal(Enum.GetValues(typeof(LORVIVIO.Platform.Platform)).Cast<object>().Distinct().Count(), site.Count("Platform"));
                }
            });
        }

        [Fact]
        public void BuildFlagWithAValueOtherThanTrueOrFalseIsRefusedBeforeTheBuildIsMade()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    string build = new Random().Next(1000, 100000).ToString();
                    string log = site.RunConsole("build-flag " + build + " ASSETSTATS yes\n");
                    Assert.Contains("Invalid value argument (yes)", log);

                    using (BuildClient builds = new BuildClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "Build.svc")), false))
                    {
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
