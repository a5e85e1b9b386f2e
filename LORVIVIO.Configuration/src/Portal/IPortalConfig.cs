/*
 * Portal settings: display names, route, logo and icon paths, an update interval, and lists of
 * bug-tracker, statistic server, shortcut menu and external link entries. Its Uri getters build
 * portal addresses, and their overloads narrow from the portal root down to an automation web
 * alias, a job id or a server host. GetPortalUlogUri takes an errorsOnly flag that defaults to
 * false.
 */
namespace LORVIVIO.Configuration.Portal
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 
    /// </summary>
    public interface IPortalConfig
    {
        string Name { get; }
        string ShortName { get; }
        string RouteName { get; }
        string LogoPath { get; }
        string IconPath { get; }
        /// <summary>
        /// A plain int whose type states no unit.
        /// </summary>
        int UpdateInterval { get; }
        /// <summary>
        /// All four collections are exposed as IEnumerable, so this contract gives no way to add or
        /// remove entries.
        /// </summary>
        IEnumerable<IPortalBugstarConfig> BugstarConfigs { get; }
        IEnumerable<IPortalStatisticServerConfig> StatisticServers { get; }
        IEnumerable<IPortalShortcutMenuItemConfig> ShortcutMenuItems { get; }
        IEnumerable<IPortalExternalLinkConfig> ExternalLinks { get; }

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalProjectUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationUri(String webAlias);

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationUri(String webAlias, Guid jobId);

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationStatusUri(String webAlias);

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationMonitorUri(String webAlias);

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationMonitorStatusServerUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationMatrixUri(String webAlias);

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalAutomationAdminActionServerUri(String webAlias);

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalGameBuildVersionsUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalToolsVersionsUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalUlogUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalUlogUri(String serverHost, Guid jobId, bool errorsOnly = false);

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalUlogDownloadUri();

        /// <summary>
        /// 
        /// </summary>
        Uri GetPortalUlogDownloadUri(String serverHost, Guid jobId);
    } // IPortalConfig
} // LORVIVIO.Configuration
