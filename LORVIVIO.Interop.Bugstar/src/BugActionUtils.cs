/*
 * Maps a BugAction value to the action string Bugstar expects through one extension method with a
 * switch, returning null for any value that has no case here.
 */
using System;

namespace LORVIVIO.Interop.Bugstar
{

    /// <summary>
    /// This contains a helper extension method used to convert the BugAction to its correct BugStar one.
    /// </summary>
    public static class BugActionUtils
    {
        /// <summary>
        /// Called as an extension, for example action.ToBugstarAction(); each case pairs a member
        /// with an upper-case string, so BugAction.MarkAsNotSeen yields "ACTION_MARK_AS_NOT_SEEN".
        /// </summary>
        public static String ToBugstarAction( this BugAction action )
        {
            switch ( action )
            {
                case BugAction.Resolve:
                    return "ACTION_RESOLVE";
                case BugAction.Version:
                    return "ACTION_VERSION";
                case BugAction.Waive:
                    return "ACTION_WAIVE";
                case BugAction.MarkAsDuplicate:
                    return "ACTION_MARK_AS_DUPLICATE";
                case BugAction.MarkAsNotSeen:
                    return "ACTION_MARK_AS_NOT_SEEN";
                case BugAction.RequestMoreInfo:
                    return "ACTION_REQUEST_MORE_INFO";
                case BugAction.MarkAsNotInBuild:
                    return "ACTION_MARK_AS_NOT_IN_BUILD";
                case BugAction.Close:
                    return "ACTION_CLOSE";
                case BugAction.Reopen:
                    return "ACTION_REOPEN";
                case BugAction.Initiate:
                    return "ACTION_INITIATE";
                case BugAction.Postpone:
                    return "ACTION_POSTPONE";
                // Any value without a case, including an integer cast to BugAction, returns null
                // rather than throwing, so callers must check for null.
                default:
                    return null;
            }
        }
    }

} // namespace LORVIVIO.Interop.Bugstar
