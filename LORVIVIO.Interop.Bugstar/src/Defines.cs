using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Bug actions
    /// </summary>
    public enum BugAction
    {
        Resolve,
        Version,
        Waive,
        MarkAsDuplicate,
        MarkAsNotSeen,
        RequestMoreInfo,
        MarkAsNotInBuild,
        Close,
        Reopen,
        Initiate,
        Postpone
    }

    /// <summary>
    /// Each attribute holds the exact string the service uses for that category; renaming a member
    /// is fine, changing the string is not.
    /// </summary>
    public enum BugCategory
    {
        [Attributes.BugstarData("A")]
        A,
        [Attributes.BugstarData("B")]
        B,
        [Attributes.BugstarData("C")]
        C,
        [Attributes.BugstarData("D")]
        D,
        [Attributes.BugstarData("TASK")]
        Task,
        [Attributes.BugstarData("TODO")]
        Todo,
        [Attributes.BugstarData("TRACK")]
        Track,
        [Attributes.BugstarData("WISH")]
        Wish
    }

    public enum BugField
    {
        [Attributes.BugstarData("Id")]
        Id,
        [Attributes.BugstarData("Summary")]
        Summary,
        [Attributes.BugstarData("Description")]
        Description,
        [Attributes.BugstarData("Grid")]
        Grid,
        /// <summary>
        /// One logical field can span several service columns, listed comma separated.
        /// </summary>
        [Attributes.BugstarData("X,Y,Z")]
        Location,
        [Attributes.BugstarData("Xf,Yf,Zf")]
        MapLocation,
        /// <summary>
        /// Time of day is sent as separate hour and minute columns.
        /// </summary>
        [Attributes.BugstarData("Todhrs,Todmins")]
        TimeOfDay,
        [Attributes.BugstarData("State")]
        State,
        [Attributes.BugstarData("Developer")]
        Developer,
        [Attributes.BugstarData("Priority")]
        Priority,
        [Attributes.BugstarData("Category")]
        Category,
        /// <summary>
        /// The service calls the QA owner field Tester.
        /// </summary>
        [Attributes.BugstarData("Tester")]
        QAOwner,
        [Attributes.BugstarData("EstimatedTime")]
        EstimatedTime,
        [Attributes.BugstarData("ActualTime")]
        ActualTime,
        [Attributes.BugstarData("TagList")]
        TagList,
    }

    public enum BugPriority
    {
        /// <summary>
        /// Only the highest and lowest priorities carry a label in their service strings; the
        /// values must match the server exactly.
        /// </summary>
        [Attributes.BugstarData("1 - HIGH")]
        High,
        [Attributes.BugstarData("2")]
        P2,
        [Attributes.BugstarData("3")]
        P3,
        [Attributes.BugstarData("4")]
        P4,
        [Attributes.BugstarData("5 - LOW")]
        Low
    }

    /// <summary>
    /// Numbers are explicit and start at 1, so default(BugState) is 0 and names no state. Keep
    /// existing numbers fixed, as stored values may rely on them.
    /// </summary>
    public enum BugState
    {
        /// <summary>
        /// The BugstarData string is what the service sends and expects; the display name is only
        /// for showing to users.
        /// </summary>
        [Attributes.BugstarData("DEV"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Dev (Fixing)")]
        Dev = 1,
        [Attributes.BugstarData("BUILD_RESOLVED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Dev (Fixed, Awaiting Build)")]
        Resolved = 2,
        [Attributes.BugstarData("TEST_MORE_INFO"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Test(Need More Info)")]
        Test_More_Info = 3,
        [Attributes.BugstarData("TEST_TO_VERIFY"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Test (Verifying)")]
        Test_Verify = 4,
        [Attributes.BugstarData("REVIEW_FIXED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Review (Confirm Fixed)")]
        Review_Fixed = 5,                  
        [Attributes.BugstarData("REVIEW_WAIVED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Review (Confirm Waived)")]
        Review_Waived = 6,
        [Attributes.BugstarData("REVIEW_DUPLICATE"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Review (Confirm Duplicate)")]
        Review_Duplicated = 7,
        [Attributes.BugstarData("REVIEW_NOT_SEEN"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Review (Confirm No Repro)")]
        Review_Not_Seen = 8,
        [Attributes.BugstarData("CLOSED_FIXED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Closed (Fixed)")]
        Closed_Fixed = 9,
        [Attributes.BugstarData("CLOSED_WAIVED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Closed (Waived)")]
        Closed_Waived = 10,
        [Attributes.BugstarData("CLOSED_DUPLICATE"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Closed (Duplicate)")]
        Closed_Duplicate = 11,
        [Attributes.BugstarData("CLOSED_NOT_SEEN"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Closed (No Reproduction)")]
        Closed_Not_Seen = 12,
        /// <summary>
        /// Numbers are not in workflow order: Review_Resolved and later states were appended after
        /// the closed states.
        /// </summary>
        [Attributes.BugstarData("REVIEW_RESOLVED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Review (Confirm Resolved)")]
        Review_Resolved = 13,
        [Attributes.BugstarData("PLANNED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Dev (Planned)")]
        Planned = 14,
        [Attributes.BugstarData("TEST_NOT_SEEN"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Test (Repro Required)")]
        Test_Not_Seen = 15,
        [Attributes.BugstarData("ON_HOLD"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("On Hold")]
        On_Hold = 16,
        [Attributes.BugstarData("DEV_FAIL"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Dev (Reopened)")]
        Dev_Fix_Failed = 17,
        [Attributes.BugstarData("BLOCKED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Blocked")]
        Blocked = 18,
        [Attributes.BugstarData("BLOCKED_PLANNED"), LORVIVIO.Base.Attributes.FieldDisplayNameAttribute("Blocked (Planned)")]
        Blocked_Planned = 19
    }

    /// <summary>
    /// DepartmentTimeType.
    /// </summary>
    public enum DepartmentTimeType
    {
        Development,
        QA
    }

    /// <summary>
    /// Service entry points, with each synchronous lookup paired with a Task-returning form.
    /// </summary>
    public interface IBugstarService
    {
        //---------------------------------------------------------------------
        // Properties
        //---------------------------------------------------------------------

        /// <summary>
        /// Project Id property; returns currently selected project.
        /// </summary>
        uint ProjectId { get; }

        //---------------------------------------------------------------------
        // Public Methods
        //---------------------------------------------------------------------

        IEnumerable<Organisation.Project> GetAvailableProjects();
        
        Organisation.Project GetActiveProject();

        Task<Organisation.Project> GetActiveProjectAsync();

        Organisation.Project GetProjectById(uint id);

        Task<Organisation.Project> GetProjectByIdAsync(uint id);

        /// <summary>
        /// projectCache, when given, lets repeated lookups reuse projects already fetched, keyed by
        /// project id.
        /// </summary>
        Bug GetBugById(uint id, Dictionary<uint, Organisation.Project> projectCache = null);

        Task<Bug> GetBugByIdAsync(uint id, Dictionary<uint, Organisation.Project> projectCache = null);

        /// <summary>
        /// Perform a Bugstar Action on a Bug.
        /// </summary>
        /// <returns>Success</returns>
        bool PerformBugAction(Organisation.Project project, UInt32 bugId, BugAction action);

        /// <summary>
        /// Add time to a bug.
        /// </summary>
        void AddTimeToBug(Organisation.Project project, UInt32 bugId, uint timeInMinutes, TimeType timeType, string comment);
    }

    /// <summary>
    ///From Time recording tool docs
    ///<pre>
    ///      1 - Work
    ///      2 - Rework
    ///      3 - Exporting
    ///      4 - Tools Issue
    ///      5 - Build Issue
    ///      6 - Support
    ///</pre>
    /// </summary>
    public enum TimeType
    {
        //Must be 0 or it will save as Work time, even when the type is set to 0.
        Unknown = 0,
        /// <summary>
        /// Numbers 1 to 6 match the codes listed above, so they must not be reordered.
        /// </summary>
        [Attributes.BugstarData("Work")]
        Work = 1,
        [Attributes.BugstarData("Rework")]
        Rework = 2,
        [Attributes.BugstarData("Exporting")]
        Exporting = 3,
        [Attributes.BugstarData("Tools Issue")]
        ToolsIssue = 4,
        [Attributes.BugstarData("Build Issue")]
        BuildIssue = 5,
        [Attributes.BugstarData("Support")]
        Support = 6,
        /// <summary>
        /// Default is an alias for Work, not a separate value; both compare equal and share the
        /// number 1.
        /// </summary>
        Default = Work,
    };


    /// <summary>
    /// Server-side workflow to enact when performing bug actions.
    /// </summary>
    public enum Workflow
    {
        /// <summary>
        /// Requires verification we pass this in a form post to the Bugstar server
        /// so that it knows what to do with the action.
        /// </summary>
        RequiresVerification = 1,

        /// <summary>
        /// Simple bugs are bugs that are created, and not expected to go through any
        /// bugstar workflows, we just need to update the status to REVIEW_RESOLVED
        /// there is no need for a datastream format string.
        /// </summary>
        Simple,

        /// <summary>
        /// Requires a build is when a bug is resolved but has to be in a build, so
        /// the server state will revert to being in developement.
        /// </summary>
        RequiresBuild
    };
};
