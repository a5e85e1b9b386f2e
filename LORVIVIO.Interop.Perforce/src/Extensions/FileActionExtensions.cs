using Perforce.P4;
using System.Linq;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    /// <summary>
    /// Extension methods for the FileAction enum.
    /// </summary>
    public static class FileActionExtensions
    {
        #region Members

        /// <summary>
        ///  Action present in the FileAction elements that constitute an in-repository file that cannot
        ///  be accessed from the depot.
        /// </summary>
        private static readonly FileAction[] ActionsConstitutingDeletedFromDepot = { FileAction.Delete, FileAction.MoveDelete };

        #endregion // Members

        #region Methods

        /// <summary>
        /// Returns whether or not the current FileAction constitutes an in-repository file that can actually be accessed from the depot.
        /// </summary>
        /// <param name="fileAction"></param>
        /// <remarks>
        ///  Action present in the FileAction elements that constitute an in-repository file that cannot
        ///  be accessed from the depot.
        /// </remarks>
        /// <returns></returns>
        public static bool ExistsInDepot(this FileAction fileAction)
        {
            // Every action other than delete and move/delete counts as present, including add and
            // actions that do not apply.
            return !ActionsConstitutingDeletedFromDepot.Contains(fileAction);
        }
        #endregion // Methods
    }
}
