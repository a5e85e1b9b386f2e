using Perforce.P4;
using System;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    /// <summary>
    /// Extension methods for Perforce specification path classes.
    /// </summary>
    public static class PathSpecExtensions
    {
        #region Methods

        /// <summary>
        /// Determines whether a path spec's path is the same as another.
        /// </summary>
        /// <param name="spec1">Path spec that the extension method is called on</param>
        /// <param name="spec2">Path spec to compare with</param>
        /// <returns>True if the paths match</returns>
        public static bool PathStringEquals(this PathSpec spec1, PathSpec spec2)
        {
            if (spec2 == null)
                return false;

            // Paths are compared without regard to case, so "//Depot/A" matches "//depot/a".
            return spec1.Path.Equals(spec2.Path, StringComparison.OrdinalIgnoreCase);
        }

        #endregion // Methods
    }

} // LORVIVIO.Interop.Perforce.Extensions namespace
