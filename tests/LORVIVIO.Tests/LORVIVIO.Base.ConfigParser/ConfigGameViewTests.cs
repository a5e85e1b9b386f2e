using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using Xunit;

namespace LORVIVIO.Tests.ConfigParser
{
    /// <summary>
    /// Tests that read the tools configuration named by RS_TOOLSROOT. They run apart from all other tests, since
    /// one of them points RS_TOOLSROOT at a copy for a while.
    /// </summary>
    [CollectionDefinition("RS_TOOLSROOT", DisableParallelization = true)]
    public class ToolsRootCollection
    {
    }

    [Collection("RS_TOOLSROOT")]
    public class ConfigGameViewTests
    {
        public ConfigGameViewTests()
        {
            // Runs and CI set RS_TOOLSROOT; a bare test run uses the repository's toolsroot.
            if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("RS_TOOLSROOT")))
                Environment.SetEnvironmentVariable("RS_TOOLSROOT",
                    Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "toolsroot")));
        }

        [Fact]
        public void GameViewReadsSettingsAndContentTree()
        {
            using (ConfigGameView gv = new ConfigGameView())
            {
                Assert.Equal(1u, gv.BugstarId);
                Assert.Equal(8088u, gv.BugstarPort);
                Assert.Equal(2, gv.LogLevel);
                Assert.True(gv.HasLevels);
                Assert.Equal("win64", gv.Targets(gv.Branch).Single().Name);
                Assert.Equal("tools@localhost", gv.ConfigCoreView.GetLogMailAddresses().Single());

                ContentNodeLevel level = (ContentNodeLevel)gv.Content.Root.FindAll("testbed", "level").Single();
                Assert.Equal(Path.Combine(gv.ExportDir, "levels", "testbed"), level.AbsolutePath);
                ContentNodeMap map = (ContentNodeMap)gv.Content.Root.FindAll("map").Single();
                Assert.Same(level, map.Parent);
                Assert.Equal(1u, map.Seed);
                Assert.Equal(ContentNodeMap.MapSubType.Container, map.MapType);

                // Input links resolve both ways: the zip is built from the map.
                ContentNode zip = gv.Content.Root.FindFirst("testbed_01_zip", "mapzip");
                Assert.IsType<ContentNodeMapZip>(zip);
                Assert.Same(map, zip.Inputs.Single());
                Assert.Same(zip, map.Outputs.Single());
            }
        }

        [Fact]
        public void ContentAndSettingChangesAreSaved()
        {
            string original = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            string copy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(original))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", copy);
            try
            {
                using (ConfigGameView gv = new ConfigGameView())
                {
                    ContentNodeMap map = (ContentNodeMap)gv.Content.Root.FindFirst("testbed_01");
                    int changes = 0;
                    gv.Content.Changed += model => ++changes;
                    map.SLOD2Link = true;
                    map.RemoveOutput(map.Outputs.Single());
                    Assert.Equal(2, changes);
                    Assert.True(gv.Content.SaveXml());
                    gv.LogLevel = 4;
                    Assert.True(gv.Save());
                }
                using (ConfigGameView gv = new ConfigGameView())
                {
                    ContentNodeMap map = (ContentNodeMap)gv.Content.Root.FindFirst("testbed_01");
                    Assert.True(map.SLOD2Link);
                    Assert.Empty(map.Outputs);
                    Assert.Equal(4, gv.LogLevel);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", original);
                Directory.Delete(copy, true);
            }
        }
    }
}
