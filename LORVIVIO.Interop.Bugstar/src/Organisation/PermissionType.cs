/*
 * Lists the user permissions, each tagged with a camel-case string through BugstarData. The enum
 * runs from None at 0 through Reviewer, and its values follow the order of declaration.
 */
using LORVIVIO.Interop.Bugstar.Attributes;

namespace LORVIVIO.Interop.Bugstar.Organisation
{

    public enum PermissionType
    {
        /// <summary>
        /// This is the only member without a BugstarData string, and as the zero value it is the
        /// default.
        /// </summary>
        None,
        [BugstarData("superAdmin")]
        SuperAdmin,
        [BugstarData("featureTester")]
        FeatureTester,
        [BugstarData("timestarUser")]
        TimestarUser,
        [BugstarData("timestarAdmin")]
        TimestarAdmin,
        [BugstarData("timesheetValidator")]
        TimesheetValidator,
        [BugstarData("userAdmin")]
        UserAdmin,
        [BugstarData("componentAdmin")]
        ComponentAdmin,
        [BugstarData("missionAdmin")]
        MissionAdmin,
        [BugstarData("searchAdmin")]
        SearchAdmin,
        [BugstarData("buildAdmin")]
        BuildAdmin,
        [BugstarData("admin")]
        Admin,
        [BugstarData("developer")]
        Developer,
        [BugstarData("tester")]
        Tester,
        [BugstarData("reviewer")]
        Reviewer
    }
} // LORVIVIO.Interop.Bugstar.Organisation namespace
