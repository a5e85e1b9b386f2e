using System;
using System.Collections.Generic;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Information relating to a single file in perforce (local / client / depot), as fstat gives it.
    /// </summary>
    public interface IPerforceFileMetaData
    {
        #region Properties
        /// <summary>
        /// File action that the client has requested.
        /// </summary>
        PerforceFileAction Action { get; }

        /// <summary>
        /// Changelist that the file was last updated in.
        /// </summary>
        int Change { get; }

        /// <summary>
        /// Client view path for the file.
        /// </summary>
        String ClientPath { get; }

        /// <summary>
        /// Depot view path for the file.
        /// </summary>
        String DepotPath { get; }

        /// <summary>
        /// Revision number of the file in the client's workspace.
        /// </summary>
        int HaveRevision { get; }

        /// <summary>
        /// Action with which the file has been transferred to the client.
        /// </summary>
        PerforceFileAction HeadAction { get; }

        /// <summary>
        /// Head revision number of the file in the depot.
        /// </summary>
        int HeadRevision { get; }

        /// <summary>
        /// Timestamp that the file was transferred to the client's workspace.
        /// </summary>
        DateTime HeadTime { get; }

        /// <summary>
        /// true if the file is currently under the client root.
        /// </summary>
        bool IsInClient { get; }

        /// <summary>
        /// true if the file is currently in the depot.
        /// </summary>
        bool IsInDepot { get; }

        /// <summary>
        /// true if the file is in the client's view.
        /// </summary>
        bool IsMapped { get; }

        /// <summary>
        /// Local path on the client to the file.
        /// </summary>
        String LocalPath { get; }

        /// <summary>
        /// Actions by other users on the file.
        /// </summary>
        IList<PerforceFileAction> OtherActions { get; }

        /// <summary>
        /// true if any other users have the file locked.
        /// </summary>
        bool OtherLock { get; }
        #endregion // Properties
    }

} // LORVIVIO.Interop.Perforce namespace
