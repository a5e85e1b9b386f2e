using Perforce.P4;

namespace LORVIVIO.Interop.Perforce.Extensions
{

    /// <summary>
    /// Extension methods for Perforce file specification class.
    /// </summary>
    public static class FileSpecExtensions
    {
        #region Methods

        /// <summary>
        /// Determines whether any of the 3 paths defined on one file spec matches the corresponding path of the other file spec.
        /// </summary>
        /// <param name="spec1">First file spec that the extension method is called on</param>
        /// <param name="spec2">Second file spec that will be compared with <paramref name="spec1"/></param>
        /// <returns>True if any path property of <paramref name="spec2"/> matches the corresponding property from spec1</returns>
        public static bool AnyPathEquals(this FileSpec spec1, FileSpec spec2)
        {
            // Paths are compared in the order local, client, depot; a null path on spec2 is
            // skipped, and a null path on spec1 gives no match for that kind.
            if (spec2.LocalPath != null && spec2.LocalPath.PathStringEquals(spec1.LocalPath))
                return true;
            if (spec2.ClientPath != null && spec2.ClientPath.PathStringEquals(spec1.ClientPath))
                return true;
            if (spec2.DepotPath != null && spec2.DepotPath.PathStringEquals(spec1.DepotPath))
                return true;

            // Two specs that match on no path kind, including specs whose paths are all null,
            // compare as unequal.
            return false;
        }

        #endregion // Methods
    }

} // LORVIVIO.Interop.Perforce.Extensions namespace
