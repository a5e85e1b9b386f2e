using LORVIVIO.Configuration;

namespace LORVIVIO.Base.Configuration.Reports
{
    /// <summary>
    /// Creates the reports configuration of a project.
    /// </summary>
    public static class ReportsConfigFactory
    {
        /// <summary>
        /// Loads etc/reports.xml under the tools root; throws ConfigurationException when it is
        /// missing or invalid.
        /// </summary>
        public static IReportsConfig CreateReportsConfig(IProject project)
        {
            return (new ReportsConfig(project));
        }
    }

} // LORVIVIO.Base.Configuration.Reports namespace
