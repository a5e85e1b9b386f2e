/*
 * Holds the string tokens written into the Bugstar search XML and the enums that callers use to
 * pick them. The nested static classes supply element names, attribute names and attribute values.
 * The builder's switch helpers translate each enum member into the matching constant, so callers
 * work with enums while only the strings appear in the saved file.
 */
namespace LORVIVIO.Interop.Bugstar.ApplicationSearch
{
    public static class BugstarApplicationSearchSettings
    {
        public static class ElementName
        {
            public const string Comparison = "Comparison";
            public const string Collection = "Collection";
            /// <summary>
            /// This name is lowercase, unlike the other element names, and equals
            /// AttributeName.Value, so a value element reads &lt;value type="int" value="42"/&gt;.
            /// </summary>
            public const string Value = "value";
        }

        public static class AttributeName
        {
            public const string Operation = "op";
            public const string Type = "type";
            public const string Value = "value";
            public const string Field = "field";
        }

        public static class ComparisonOperation
        {
            /// <summary>
            /// Operators that contain spaces are written verbatim as attribute text, e.g. op="NOT
            /// IN".
            /// </summary>
            public const string Equal = "=";
            public const string InList = "IN";
            public const string NotInList = "NOT IN";
            public const string Set = "IS SET";
            public const string NotSet = "NOT IS SET";
            public const string InGlobalDepartment = "DEPARTMENT GLOBAL MEMBER";
            public const string InDepartment = "DEPARTMENT MEMBER";
        }

        public static class CollectionOperation
        {
            public const string And = "AND";
            public const string Or = "OR";
        }

        /// <summary>
        /// These go into the type attribute of each value element; the builder picks the type from
        /// the search field.
        /// </summary>
        public static class ValueType
        {
            public const string Integer = "int";
            public const string DatabaseEntry = "dbe";
            public const string Parameter = "parameter";
        }

        public static class ProjectParameter
        {
            public const string CurrentProject = "thisProject";
            public const string AllActiveProjects = "allUserProjects";
            public const string AllProjects = "allUserProjectsIncludingInactive";
        }

        public static class SearchField
        {
            public const string Project = "Task_Project";
            public const string BugId = "id";
            public const string Mission = "Bug_Mission";
            public const string MissionOwner = "Bug_Mission_Owner";
            public const string MissionChapter = "Bug_Mission_Chapter";
            public const string CurrentOwner = "Task_CurrentOwner";
            public const string Status = "Task_Status";
        }

        public static class StatusParameter
        {
            public const string Open = "openStates";
            public const string OpenBlockedOrPlanned = "openBlockedPlannedStates";
            public const string Closed = "closedStates";
            public const string AwaitingReview = "awaitingReviewStates";
            public const string AwaitingTest = "awaitingTestStates";
            public const string Planned = "plannedStates";
            public const string NotClosed = "notClosedStates";
            public const string BlockedOrOnHold = "blockedOrOnHoldStates";
        }
    }

    /// <summary>
    /// CurrentProject is the first member and therefore the enum's default value, matching the
    /// builder constructor's default argument.
    /// </summary>
    public enum ProjectDefaults
    {
        CurrentProject,
        AllActiveProjects,
        AllProjects,
    }

    public enum ComparisonOperationType
    {
        Equal,
        InList,
        NotInList,
        Set,
        NotSet,
        InGlobalDepartment,
        InDepartment,
    }

    /// <summary>
    /// AllOfThese is the first member and therefore the default value; it maps to AND, and
    /// AnyOfThese maps to OR.
    /// </summary>
    public enum CollectionOperationType
    {
        AllOfThese,
        AnyOfThese,
    }

    /// <summary>
    /// Each member needs a case in both the field-name switch and the value-type switch of the
    /// builder.
    /// </summary>
    public enum SearchFieldType
    {
        Project,
        BugId,
        Mission,
        MissionOwner,
        MissionChapter,
        CurrentOwner,
        Status,
    }

    /// <summary>
    /// These map to StatusParameter macros and reach the XML only through the builder's status
    /// overload, which always uses IN.
    /// </summary>
    public enum TaskStatusTypes
    {
        Open,
        OpenBlockedOrPlanned,
        Closed,
        AwaitingReview,
        AwaitingTest,
        Planned,
        NotClosed,
        BlockedOrOnHold,
    }
}
