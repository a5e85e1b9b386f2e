using System;
using LORVIVIO.Tests.StatisticsConsole;
using LORVIVIO.Tests.StatsServer;
using Xunit;

namespace LORVIVIO.Tests.ReportUtility
{
    /// <summary>
    /// ReportUtility's job against the started statistics server: the level and its sections come from the latest
    /// build's stats, which the console synced from the testbed's export data.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ReportUtilityServerTests
    {
        [Fact]
        public void ArchetypesUsingTheGivenTexturesAreReported()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    SyncStatsTests.SyncTestbed(site, new Random().Next(1000, 100000).ToString());

                    string output;
                    int exitCode = site.Run("ReportUtility.exe", "-r yes -l testbed " +
                        "x:/project/assets/maps/textures/tb_rock_d.tif x:/project/assets/maps/textures/TB_BENCH_D.tif", out output);
                    Assert.True(exitCode == 0, output);
                    // Files are listed in name order; a texture matches whatever its letter case.
                    Assert.Contains("x:/project/assets/maps/textures/TB_BENCH_D.tif is referenced by 1 object definition(s).\n\ttestbed_01 - tb_bench\n", output);
                    Assert.Contains("x:/project/assets/maps/textures/tb_rock_d.tif is referenced by 2 object definition(s).", output);
                    Assert.Contains("\ttestbed_01 - tb_rock\n", output);
                    Assert.Contains("\ttestbed_01 - tb_rock_lod\n", output);

                    // A level the server does not know ends the run with an error code.
                    exitCode = site.Run("ReportUtility.exe", "-r yes -l nosuchlevel x:/project/assets/maps/textures/tb_rock_d.tif", out output);
                    Assert.True((sbyte)exitCode == -1, output);
                    Assert.Contains("Level not found.", output);
                }
            });
        }
    }
}
