/*
 * Maps a Bugstar permission string to its PermissionType by comparing it with each value's Bugstar
 * data string, returning None when nothing matches.
 */
using System;
using LORVIVIO.Interop.Bugstar.Attributes;

namespace LORVIVIO.Interop.Bugstar.Organisation
{

    public static class PermissionTypeUtils
    {
        public static PermissionType ConvertStringToPermissionType(String s)
        {
            foreach (PermissionType permissionType in Enum.GetValues(typeof(PermissionType)))
            {
                String bugstarData = permissionType.GetBugstarData();
                // The comparison is case-sensitive, so a string differing only in case does not
                // match.
                if (String.Compare(bugstarData, s) == 0)
                    return (permissionType);
            }
            return (PermissionType.None);
        }
    }

} // LORVIVIO.Interop.Bugstar.Organisation namespace
