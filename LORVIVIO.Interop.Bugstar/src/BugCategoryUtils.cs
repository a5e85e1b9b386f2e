namespace LORVIVIO.Interop.Bugstar
{
    using System;
    using LORVIVIO.Interop.Bugstar.Attributes;

    /// <summary>
    /// Bug category utility class.
    /// </summary>
    public static class BugCategoryUtils
    {
        /// <summary>
        /// Convert from Bugstar string to BugCategory enumeration.
        /// </summary>
        public static BugCategory FromBugstarString(String data)
        {
            // Unrecognised or empty text maps to BugCategory.C instead of throwing.
            BugCategory category;
            if (!data.TryGetBugstarEnumFromString(out category))
                category = BugCategory.C;
            return (category);
        }

        public static String ToBugstarString(this BugCategory category)
        {
            // Produces the service's text form, the inverse of FromBugstarString for known values.
            return (category.GetBugstarData());
        }
    } // BugCategory
}
