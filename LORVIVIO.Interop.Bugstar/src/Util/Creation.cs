using System;
using System.IO;

namespace LORVIVIO.Interop.Bugstar.Util
{
    /// <summary>
    /// Locations of the files the client keeps on this machine.
    /// </summary>
    internal static class Creation
    {
        #region Properties
        /// <summary>
        /// Folder where downloaded attachments are cached, one file per attachment id.
        /// </summary>
        internal static String AttachmentCacheDir
        {
            get { return (Path.Combine(Path.GetTempPath(), "Bugstar", "Attachments")); }
        }
        #endregion // Properties
    }
} // LORVIVIO.Interop.Bugstar.Util namespace
