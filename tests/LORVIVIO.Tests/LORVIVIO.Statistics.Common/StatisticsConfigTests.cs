/*
 * Checks that a StatisticsConfig built without arguments takes its servers, Vertica servers and
 * report directories from the repository's tools root. It also checks that the default server and
 * its Vertica server are the same objects as the matching entries in Servers and VerticaServers,
 * not copies. ToolsRoot.Config is asserted first so the tools-root configuration exists before the
 * config is constructed.
 */
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.StatisticsCommon
{
    /// <summary>
    /// The statistics settings of the repository's toolsroot/.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class StatisticsConfigTests
    {
        [Fact]
        public void ServersAndReportDirectoriesComeFromTheToolsRoot()
        {
            Assert.NotNull(ToolsRoot.Config);
            IStatisticsConfig config = new StatisticsConfig();

            Assert.Equal("127.0.0.1", config.DefaultServer.Address);
            Assert.Equal(8092u, config.DefaultServer.Port);
            Assert.Same(config.DefaultServer, config.Servers["IIS"]);
            Assert.Same(config.VerticaServers["local"], config.DefaultServer.VerticaServer);
            Assert.Equal("VerticaService", config.DefaultServer.VerticaServer.Service);
            // The stylesheets directory is compared as a full path under the tools root's
            // etc/statistics folder.
            Assert.Equal(ToolsRoot.FullPath("etc", "statistics", "stylesheets"), config.Reports.StylesheetsDirectory);
        }
    }
}
