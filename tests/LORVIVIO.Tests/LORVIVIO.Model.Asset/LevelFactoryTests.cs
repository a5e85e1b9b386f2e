/*
 * Checks that a LevelFactory built on the shared tools-root config lists its local levels and maps
 * level stats onto properties. Each test builds the factory from ToolsRoot.Config and a bugstar
 * config for the same project, disposes it through using, and reads levels from the Local data
 * source. Tests in the RS_TOOLSROOT xUnit collection run one after another, not in parallel.
 */
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Asset.Level;
using LORVIVIO.Model.Common;
using LORVIVIO.Tests.Configuration;
using Xunit;
using ILevel = LORVIVIO.Model.Common.ILevel;
using ILevelCollection = LORVIVIO.Model.Common.ILevelCollection;

namespace LORVIVIO.Tests.ModelAsset
{
    [Collection("RS_TOOLSROOT")]
    public class LevelFactoryTests
    {
        [Fact]
        public void LocalLevelsAreTheContentTreeLevelsAfterNone()
        {
            IConfig config = ToolsRoot.Config;
            using (LevelFactory factory = new LevelFactory(config, ConfigFactory.CreateBugstarConfig(LORVIVIO.Base.Logging.NullLog.Default, config.Project)))
            {
                ILevelCollection levels = factory.CreateCollection(DataSource.Local);
                // The array comparison is order-sensitive: "None" must come first and then
                // "testbed", and any extra level fails it.
                Assert.Equal(new[] { "None", "testbed" }, levels.Select(l => l.Name).ToArray());
            }
        }

        [Fact]
        public void LevelStatsOfCharactersAndMapHierarchyResolveToTheirOwnProperties()
        {
            IConfig config = ToolsRoot.Config;
            using (LevelFactory factory = new LevelFactory(config, ConfigFactory.CreateBugstarConfig(LORVIVIO.Base.Logging.NullLog.Default, config.Project)))
            {
                ILevel level = factory.CreateCollection(DataSource.Local).Single(l => l.Name == "testbed");
                // The lookup is built from the level's runtime type, not from the ILevel
                // interface, so it finds that class's own properties.
                var lookup = StreamableStatUtils.GetPropertyInfoLookup(level.GetType());

                Assert.Equal("MapHierarchy", lookup[StreamableLevelStat.MapHierarchy].Name);
                Assert.Equal("Characters", lookup[StreamableLevelStat.Characters].Name);
            }
        }
    }
}
