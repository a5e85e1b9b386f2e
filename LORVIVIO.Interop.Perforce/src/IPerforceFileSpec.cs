using System;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// A file named by any of its depot, client or local paths; a path that is not known is null.
    /// </summary>
    public interface IPerforceFileSpec
    {
        #region Properties
        /// <summary>
        /// Client view path of the file, or null.
        /// </summary>
        String ClientPath { get; }

        /// <summary>
        /// Depot path of the file, or null.
        /// </summary>
        String DepotPath { get; }

        /// <summary>
        /// Local path of the file, or null.
        /// </summary>
        String LocalPath { get; }
        #endregion // Properties
    }

} // LORVIVIO.Interop.Perforce namespace
