/*
 * Loads the shared tools configuration and checks what the reports configuration reads from it:
 * one custom report group with a subgroup, the automated report folder and its per-build stats
 * file, and a generator report's class name and typed parameters.
 */
using System.IO;
using System.Linq;
using LORVIVIO.Base.Configuration.Reports;
using LORVIVIO.Configuration;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.BaseConfiguration
{
    /// <summary>
    /// ReportsConfig reading toolsroot/etc/reports.xml.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ReportsConfigTests
    {
        [Fact]
        public void ReportsXml_GroupsAutomatedPathsAndGeneratorReports()
        {
            IProject project = ToolsRoot.Config.Project;
            IReportsConfig reports = ReportsConfigFactory.CreateReportsConfig(project);

            // Single throws unless there is exactly one element, so these lines also pin the
            // counts of groups, reports in the group and subgroups.
            ICustomReportGroup map = reports.ReportGroups.Single();
            Assert.Equal("tools/bin/texture_report.exe", map.Reports.Single().Executable);
            Assert.Equal("Prop counts", map.SubGroups.Single().Reports.Single().Name);

            string automated = ToolsRoot.FullPath("project", "reports", "automated");
            Assert.Equal(automated, reports.AutomatedReports.BaseDirectory);
            Assert.Equal(Path.Combine(automated, "build_stats.xml"), reports.AutomatedReports.PerBuildStatsFile);

            IReportConfig summary = reports.ReportGeneratorConfig.Reports["Build summary"];
            Assert.Equal("BuildSummaryReport", summary.ClassName);
            // GetFullPath brings the stored string to the same full form that FullPath returns, so
            // separators or relative segments in it don't break the comparison.
            Assert.Equal(ToolsRoot.FullPath("project", "build", "dev", "stats"), Path.GetFullPath((string)summary.Parameters["StatsDirectory"]));
            // Assert.Equal compares as objects here, so the stored parameter must be a boxed int
            // 50, not a string or another numeric type.
            Assert.Equal(50, summary.Parameters["MaxEntries"]);
        }
    }
}
