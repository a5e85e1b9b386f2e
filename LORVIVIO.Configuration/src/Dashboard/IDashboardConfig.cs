using System;

namespace LORVIVIO.Configuration.Dashboard
{
    /// <summary>
    /// Dashboard configuration interface to select dashboard endpoints
    /// </summary>
    public interface IDashboardConfig
    {
        /// <summary>
        /// Returns a Uri for the dashboard web interface for the current PLATFORM_PROJECT
        /// </summary>
        /// <returns>The dashboard host Uri</returns>
        Uri GetDashboardProjectUri();

        /// <summary>
        /// Returns a Uri to query the AA agent
        /// </summary>
        Uri GetDashboardAutomationAdminActionServerUri(string webAlias);

        /// <summary>
        /// Returns a Uri for the ULOG interface
        /// </summary>
        /// <returns>The dashboard host Uri</returns>
        Uri GetDashboardUlogUri();

        /// <summary>
        /// Returns a Uri for the ULOG interface. Will return the specific view for a particular job Id.
        /// </summary>
        Uri GetDashboardUlogUri(string serverHost, Guid jobId, bool errorsOnly = false);


        /// <summary>
        /// Returns a Uri for the ULOG download interface
        /// </summary>
        /// <returns>The dashboard host Uri</returns>
        Uri GetDashboardUlogDownloadUri();

        /// <summary>
        /// Returns a Uri for the ULOG download interface
        /// </summary>
        /// <returns>The dashboard host Uri</returns>
        Uri GetDashboardUlogDownloadUri(string serverHost, Guid jobId);
    }
}
