using System;

namespace LORVIVIO.Interop.Bugstar.Hierarchy
{
    /// <summary>
    /// Helpers for the actions used when updating the parent child relationship of a bug.
    /// </summary>
    public static class ParentChildUpdateActionUtil
    {
        /// <summary>
        /// Convert this action to the bugstar string.
        /// </summary>
        /// <returns></returns>
        public static String ToBugString(this ParentChildUpdateAction action)
        {
            switch (action)
            {
                case ParentChildUpdateAction.AddChildren: return "addChildren";
                case ParentChildUpdateAction.RemoveChildren: return "removeChildren";
                case ParentChildUpdateAction.AddParent: return "addParent";
                case ParentChildUpdateAction.RemoveParent: return "removeParent";
                // Any value outside the four known actions yields null rather than throwing, so
                // callers building a request must handle a null action string.
                default: return null;
            }
        }
    }
} // LORVIVIO.Interop.Bugstar.Hierarchy namespace
