/*
 * Converts between BugState values and their Bugstar strings through the attribute helpers,
 * passing BugState.Unknown as the fallback.
 */
using System;
using LORVIVIO.Model.Bugstar.Attributes;

namespace LORVIVIO.Model.Bugstar
{
    public static class BugStateUtils
    {
        public static BugState FromBugstarString(string data)
        {
            return (data.GetBugstarEnumFromString(BugState.Unknown));
        }

        public static String ToBugstarString(this BugState state)
        {
            return (state.GetBugstarData());
        }
    }
}
