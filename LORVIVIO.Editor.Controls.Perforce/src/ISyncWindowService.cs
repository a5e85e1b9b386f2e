/*
 * Declares the contract for showing a Perforce sync dialog over a set of file paths.
 */
using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls.Perforce
{
    public interface ISyncWindowService
    {
        /// <summary>
        /// By default the dialog allows cancelling, shows progress, and offers only the Sync and
        /// Cancel buttons.
        /// </summary>
        void ShowSyncWindow(IEnumerable<string> filesToUse, bool canCancel = true, bool showProgress = true,
            SyncWindowButtons windowButtons = SyncWindowButtons.SyncCancel);
    } // LORVIVIO.Editor.Controls.Perforce.ISyncWindowService {Interface}
}
