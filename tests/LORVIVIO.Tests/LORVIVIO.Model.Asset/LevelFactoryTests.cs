/*
 * Checks that a LevelFactory built from the tools config and a second config, made with a NullLog,
 * lists the local levels as None followed by testbed.
 */
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Asset.Level;
using LORVIVIO.Model.Common;
using LORVIVIO.Tests.Configuration;
using Xunit;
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
            // The factory is disposable, and it is disposed by the using block after the
            // collection has been read.
            using (LevelFactory factory = new LevelFactory(config, ConfigFactory.CreateBugstarConfig(LORVIVIO.Base.Logging.NullLog.Default, config.Project)))
            {
                ILevelCollection levels = factory.CreateCollection(DataSource.Local);
                Assert.Equal(new[] { "None", "testbed" }, levels.Select(l => l.Name).ToArray());
            }
        }
    }
}
