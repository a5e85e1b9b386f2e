/*
 * Holds the names used in Bugstar REST paths and XML elements as internal string constants.
 * GameAsserts, for example, joins BugstarBugs, a bug Id and BugstarGameAsserts into its query
 * path. It also uses BugstarGameAssert as the child element name.
 */
using System;

namespace LORVIVIO.Interop.Bugstar.Common
{

    /// <summary>
    /// Bugstar service commands as simple string constants.
    /// </summary>
    internal static class Commands
    {
        internal const String BugstarAction = "Action";
        internal const String BugstarAttachments = "Attachments";
        internal const String BugstarBugs = "Bugs";
        internal const String BugstarCategories = "Categories";
        internal const String BugstarComments = "Comments";
        internal const String BugstarComponents = "Components";
        internal const String BugstarCreateAttachment = "CreateAttachment";
        internal const String BugstarCurrentuser = "CurrentUser";
        internal const String BugstarData = "Data";
        internal const String BugstarDatapoints = "DataPoints";
        internal const String BugstarDownloadAttachment = "DownloadAttachment";
        internal const String BugstarGraphs = "Graphs";
        internal const String BugstarGrids = "Grids";
        internal const String BugstarGroups = "Groups";
        internal const String BugstarMaps = "Maps";
        /// <summary>
        /// The constant name has no version suffix, but its value is "MissionsV2".
        /// </summary>
        internal const String BugstarMissions = "MissionsV2";
        internal const String BugstarMissionCheckpoint = "Checkpoint";
        internal const String BugstarParameters = "Parameters";
        internal const String BugstarPriorities = "Priorities";
        internal const String BugstarProjects = "Projects";
        internal const String BugstarRegisterAttachment = "RegisterAttachment";
        internal const String BugstarReports = "Reports";
        internal const String BugstarSearches = "Searches";
        /// <summary>
        /// This value and the next one are search modes rather than resource names.
        /// </summary>
        internal const String BugstarSearchModeOpenbylocation = "OpenByLocation";
        internal const String BugstarSearchModeFulltext = "FulltextSearch";
        internal const String BugstarSearchIds = "Ids";
        internal const String BugstarBugtimerecords = "BugTimeRecords";
        internal const String BugstarStudios = "Studios";
        internal const String BugstarStylesheet = "Stylesheet";
        internal const String BugstarTeams = "Teams";
        /// <summary>
        /// Unlike its neighbours, this constant has no Bugstar prefix in its name.
        /// </summary>
        internal const String BugTimeRecord = "BugTimeRecord";
        internal const String BugstarTeamsv2 = "TeamsV2";
        internal const String BugstarDefaults = "Defaults";
        internal const String BugstarUsers = "Users";
        internal const String BugstarBuild = "Builds";
        /// <summary>
        /// This is the only value here written in lower camel case, and it is passed on exactly as
        /// written.
        /// </summary>
        internal const String BugstarBuildConfig = "buildConfiguration";
        /// <summary>
        /// GameAsserts uses this plural as a REST path segment and as the wrapper element name.
        /// </summary>
        internal const String BugstarGameAsserts = "GameAsserts";
        /// <summary>
        /// GameAsserts reads child elements with this singular name during deserialisation.
        /// </summary>
        internal const String BugstarGameAssert = "GameAssert";

        // Non-Bugstar service commands.  Used in cases where there is no hardcoded
        // REST entry.
        internal const String Developers = "Developers";
        internal const String Testers = "Testers";
    }
} // LORVIVIO.Interop.Bugstar.Common namespace
