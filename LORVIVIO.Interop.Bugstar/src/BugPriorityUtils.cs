using System;
using LORVIVIO.Interop.Bugstar.Attributes;

namespace LORVIVIO.Interop.Bugstar
{

    /// <summary>
    /// This is a helper class containing helper methods used to convert between BugStarData for the BugPriority.
    /// </summary>
    public static class BugPriorityUtils
    {
        /// <summary>
        /// Any string that does not match a priority's tracker data falls back to P3 instead of
        /// failing. A null argument is passed straight to the extension call.
        /// </summary>
        public static BugPriority FromBugstarString( String data )
        {
            BugPriority prio;
            if ( !data.TryGetBugstarEnumFromString<BugPriority>( out prio ) )
            {
                prio = BugPriority.P3;
            }
            return prio;
        }

        /// <summary>
        /// Gives the tracker data attached to the enum member, the reverse of FromBugstarString.
        /// </summary>
        public static String ToBugstarString( this BugPriority priority )
        {
            return priority.GetBugstarData();
        }
    }

} // namespace LORVIVIO.Interop.Bugstar
