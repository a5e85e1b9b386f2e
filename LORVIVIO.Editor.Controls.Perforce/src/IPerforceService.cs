using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Perforce service handed out by an application's service provider; the editor commands
    /// add and check out the files they are given through it.
    /// </summary>
    public interface IPerforceService
    {
        #region Methods
        /// <summary>
        /// Marks the files at the given full paths for add in the default changelist.
        /// </summary>
        /// <param name="fullPaths">Full local paths of the files to add.</param>
        void AddFiles(IList<String> fullPaths);

        /// <summary>
        /// Checks out the files at the given full paths in the default changelist.
        /// </summary>
        /// <param name="fullPaths">Full local paths of the files to check out.</param>
        void EditFiles(IList<String> fullPaths);
        #endregion // Methods
    }

} // LORVIVIO.Editor.Controls.Perforce namespace
