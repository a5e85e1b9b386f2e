/*
 * Submits a pending changelist after first reverting opened files that have no changes, so only
 * modified files go in.
 */
using P4API;

namespace LORVIVIO.SourceControl.Perforce
{
    public static class ChangelistExtensions
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="changelist"></param>
        /// <param name="p4"></param>
        /// <returns></returns>
        public static P4UnParsedRecordSet SubmitModified(this P4PendingChangelist changelist, P4 p4)
        {
            // Reverting with -a first keeps unchanged files out of the submit.
            P4RecordSet retval = p4.Run("revert", "-a");
            return (changelist.Submit());
        }
    }

} // LORVIVIO.SourceControl.Perforce namespace
