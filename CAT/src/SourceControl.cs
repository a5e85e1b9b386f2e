using System;
using LORVIVIO.SourceControl.Perforce;
using P4API;

namespace CAT
{
    /// <summary>
    /// Perforce work of the tool, through the current project's version control settings.
    /// </summary>
    public static class sourceControl
    {
        #region Constants
        private const string SUBMIT_DESCRIPTION = "Cutscene approval update (CAT).";
        #endregion // Constants

        /// <summary>
        /// Syncs the given paths to their head revisions; false when Perforce reports an error.
        /// </summary>
        public static bool sync(string[] paths)
        {
            try
            {
                using (P4 p4 = projectConfig.branch.Project.SCMConnect())
                {
                    return !p4.Run("sync", paths).HasErrors();
                }
            }
            catch (P4API.Exceptions.P4APIExceptions)
            {
                return false;
            }
        }

        /// <summary>
        /// Submits the approval file: opens it for edit (adds it when the depot does not hold it
        /// yet) and submits it; true when the submit succeeded.
        /// </summary>
        public static bool submit()
        {
            string filename = CutInfo.ApprovalFilename;
            try
            {
                using (P4 p4 = projectConfig.branch.Project.SCMConnect())
                {
                    // Edit of a file the depot does not hold answers with a warning ("file(s) not on client").
                    P4RecordSet edit = p4.Run("edit", filename);
                    if (edit.HasErrors() || edit.HasWarnings())
                        p4.Run("add", filename);
                    return !p4.Run("submit", "-d", SUBMIT_DESCRIPTION, filename).HasErrors();
                }
            }
            catch (P4API.Exceptions.P4APIExceptions)
            {
                return false;
            }
        }
    }
}
