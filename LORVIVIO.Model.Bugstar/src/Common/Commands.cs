/*
 * Holds the path segments and names used to build Bugstar REST queries. For example,
 * BugstarConnection's login query appends the projects segment after "rest/", and
 * MissionCheckpoint.Query appends the checkpoint segment to a mission's query. The values are read
 * at the moment each query is built, so queries pick up whatever the fields hold then.
 */
namespace LORVIVIO.Model.Bugstar.Common
{
    internal static class Commands
    {
        internal static string BUGSTAR_CREATE_ATTACHMENT = "CreateAttachment";
        internal static string BUGSTAR_REGISTER_ATTACHMENT = "RegisterAttachment";
        internal static string BUGSTAR_BUGS = "Bugs";
        internal static string BUGSTAR_CATEGORIES = "Categories";
        internal static string BUGSTAR_COMPONENTS = "Components";
        internal static string BUGSTAR_CURRENTUSER = "CurrentUser";
        internal static string BUGSTAR_DATA = "Data";
        internal static string BUGSTAR_DATAPOINTS = "DataPoints";
        internal static string BUGSTAR_GRAPHS = "Graphs";
        internal static string BUGSTAR_GRIDS = "Grids";
        internal static string BUGSTAR_MAPS = "Maps";
        internal static string BUGSTAR_MISSIONS = "MissionsV2";
		internal static string BUGSTAR_MISSION_CHECKPOINT = "Checkpoint";
        internal static string BUGSTAR_PARAMETERS = "Parameters";
        internal static string BUGSTAR_PRIORITIES = "Priorities";
        internal static string BUGSTAR_PROJECTS = "Projects";
        internal static string BUGSTAR_REPORTS = "Reports";
        internal static string BUGSTAR_SEARCHES = "Searches";
        internal static string BUGSTAR_STYLESHEET = "Stylesheet";
        internal static string BUGSTAR_TEAMS = "Teams";
        internal static string BUGSTAR_USERS = "Users";

        internal static string BUGSTAR_SEARCH_MODE_OPENBYLOCATION = "OpenByLocation";
        internal static string BUGSTAR_DOWNLOAD_ATTACHMENT = "DownloadAttachment";
    }

} // LORVIVIO.Model.Bugstar.Common namespace
