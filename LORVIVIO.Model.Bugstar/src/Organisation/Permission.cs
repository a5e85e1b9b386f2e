using System;
using System.ComponentModel;
using LORVIVIO.Base.Collections;
using System.Xml.Serialization;
using LORVIVIO.Model.Bugstar.Attributes;

namespace LORVIVIO.Model.Bugstar.Organisation
{
    /// <summary>
    /// Values run from AllAccess = 1 up to None = 20, so no member equals 0.
    /// </summary>
    public enum PermissionType
    {
        [BugstarData("AllAccess")]
        [DescriptionAttribute("All Access")]
        AllAccess = 1,
        [BugstarData("CreateBugTodo")]
        [DescriptionAttribute("Create Bug Todo")]
        CreateBugTodo,
        [BugstarData("AlterBugTodo")]
        [DescriptionAttribute("Alter Bug Todo")]
        AlterBugTodo,
        [BugstarData("CreateBugVerification")]
        [DescriptionAttribute("Create Bug Verification")]
        CreateBugVerification,
        [BugstarData("CloseBug")]
        [DescriptionAttribute("Close Bug")]
        CloseBug,
        [BugstarData("DeleteBug")]
        [DescriptionAttribute("Delete Bug")]
        DeleteBug,
        [BugstarData("ReopenBug")]
        [DescriptionAttribute("Reopen Bug")]
        ReopenBug,
        [BugstarData("Privilege")]
        [DescriptionAttribute("Privilege")]
        Privilege,
        [BugstarData("CurrentBranch")]
        [DescriptionAttribute("Current Branch.")]
        CurrentBranch,
        [BugstarData("FutureBranch")]
        [DescriptionAttribute("Future Branch.")]
        FutureBranch,
        /// <summary>
        /// The Bugstar string here is the plural "Teams", so the input "Team" converts to None.
        /// </summary>
        [BugstarData("Teams")]
        [DescriptionAttribute("View Team.")]
        Team,
        /// <summary>
        /// Likewise "Users", not "User".
        /// </summary>
        [BugstarData("Users")]
        [DescriptionAttribute("Can view User.")]
        User,
        [BugstarData("ProgrammerAlert")]
        [DescriptionAttribute("Can Create Programmer Alerts.")]
        ProgrammerAlert,
        [BugstarData("ChangeTaskState")]
        [DescriptionAttribute("Can Change Task State.")]
        ChangeTaskState,
        [BugstarData("EditControls")]
        [DescriptionAttribute("Can Edit Controls.")]
        EditControls,
        [BugstarData("Graph")]
        [DescriptionAttribute("Can Edit and Use Graphs.")]
        Graph,
        [BugstarData("Map")]
        [DescriptionAttribute("Can Edit and Use Maps.")]
        Map,
        [BugstarData("Parameters")]
        [DescriptionAttribute("Can Edit Parameters.")]
        Parameters,
        [BugstarData("Report")]
        [DescriptionAttribute("Can Edit and Use Reports.")]
        Report,
        None
    };

    public static class PermissionTypeUtils
    {
        /// <summary>
        /// Lists the Bugstar permission types, each tagged with the string Bugstar uses for it and
        /// a readable description, and converts such a string back to a type. Every enum value is
        /// checked in declaration order, and the first one whose Bugstar string equals the input is
        /// returned; if none matches, the result is None.
        /// </summary>
        public static PermissionType ConvertStringToPermissionType(String s)
        {
            foreach (PermissionType permissionType in Enum.GetValues(typeof(PermissionType)))
            {
                String bugstarData = permissionType.GetBugstarData();
                // The comparison is case-sensitive, so "allaccess" does not match AllAccess and
                // falls through to None.
                if (String.Compare(bugstarData, s) == 0)
                    return (permissionType);
            }
            return (PermissionType.None);
        }
    }

} // LORVIVIO.Model.Bugstar.Organisation namespace
