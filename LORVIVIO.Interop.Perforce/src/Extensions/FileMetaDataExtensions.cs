using Perforce.P4;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    /// <summary>
    /// Extension methods for the FileMetaData objects
    /// </summary>
    public static class FileMetaDataExtensions
    {
        #region Methods

        /// <summary>
        /// Checks whether a file metadata is old (i.e has snyced revision less than head).
        /// Note: This will always return false for deleted files, because a delete is technically the newest version.
        /// </summary>
        /// <param name="fm"></param>
        /// <returns></returns>
        public static bool IsOld(this FileMetaData fm)
        {
            // A head delete is never old, even when the have revision is lower, because there is
            // no content left to sync.
            return fm.HeadAction != FileAction.Delete && fm.HaveRev < fm.HeadRev;
        }

        #endregion // Methods
    }
} // LORVIVIO.Interop.Perforce.Extensions namespace
