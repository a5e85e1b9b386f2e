namespace LORVIVIO.Model.Bugstar
{
    using System;
    using LORVIVIO.Base.Extensions;
    using LORVIVIO.Model.Bugstar.Attributes;

    /// <summary>
    /// Bug priority utility class.
    /// </summary>
    public static class BugPriorityUtils
    {
        /// <summary>
        /// Convert from Bugstar string to BugPriority enumeration.
        /// </summary>
        public static BugPriority FromBugstarString(String data)
        {
            // Unrecognised text maps to P3, which is also the builder's default priority.
            return (data.GetBugstarEnumFromString<BugPriority>(BugPriority.P3));
        }

        public static String ToBugstarString(this BugPriority priority)
        {
            return (priority.GetBugstarData());
        }
    } // BugPriority
}
