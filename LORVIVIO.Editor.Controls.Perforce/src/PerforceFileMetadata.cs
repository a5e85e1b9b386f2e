using System;
using System.Collections.Generic;
using LORVIVIO.Editor;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Stores information relating to a single file in perforce (local / client / depot).
    /// </summary>
    /// Comes from Perforce.P4.FileMetaData
    internal class PerforceFileMetadata : IPerforceFileMetaData
    {
        /// <summary>
        /// Every property reads through to this object on each access, so values reflect the
        /// wrapped metadata at the time of reading.
        /// </summary>
        private global::Perforce.P4.FileMetaData _metadata;

        public PerforceFileMetadata(global::Perforce.P4.FileMetaData metadata)
        {
            _metadata = metadata;
        }

        #region Properties
        /// <summary>
        /// File action that the client has requested.
        /// </summary>
        public PerforceFileAction Action
        {
            get { return _metadata.Action; }
        }

        /// <summary>
        /// Changelist that the file was last updated in.
        /// </summary>
        public int Change
        {
            get { return _metadata.Change; }
        }

        /// <summary>
        /// Client view path for the file.
        /// </summary>
        public string ClientPath
        {
            // ClientPath and LocalPath return null when the path object is absent; DepotPath
            // dereferences the path object directly, so a file with no such path throws.
            get { return _metadata.ClientPath != null ? _metadata.ClientPath.Path : null; }
        }

        /// <summary>
        /// Depot view path for the file.
        /// </summary>
        public string DepotPath
        {
            get { return _metadata.DepotPath.Path; }
        }

        /// <summary>
        /// Revision number of the file in the client's workspace; otherwise null.
        /// </summary>
        public int HaveRevision
        {
            // Despite the summary, this is an int and can never be null; a file not in the
            // workspace yields whatever HaveRev holds.
            get { return _metadata.HaveRev; }
        }

        /// <summary>
        /// Action with which the file has been transferred to the client.
        /// </summary>
        public PerforceFileAction HeadAction
        {
            get { return _metadata.HeadAction; }
        }

        /// <summary>
        /// Head revision number of the file in the depot.
        /// </summary>
        public int HeadRevision
        {
            get { return _metadata.HeadRev; }
        }

        /// <summary>
        /// Timestamp that the file was transferred to the client's workspace.
        /// </summary>
        public DateTime HeadTime
        {
            get { return _metadata.HeadTime; }
        }

        /// <summary>
        /// true if the file is currently under the client root; false otherwise.
        /// </summary>
        public bool IsInClient
        {
            get { return _metadata.IsInClient; }
        }

        /// <summary>
        /// true if the file is currently in the depot; false otherwise.
        /// </summary>
        public bool IsInDepot
        {
            get { return _metadata.IsInDepot; }
        }

        /// <summary>
        /// true if the file is in the client's view; false otherwise.
        /// </summary>
        public bool IsMapped
        {
            get { return _metadata.IsMapped; }
        }

        /// <summary>
        /// Local path on the client to the file.
        /// </summary>
        public string LocalPath
        {
            get { return _metadata.LocalPath != null ? _metadata.LocalPath.Path : null; }
        }

        /// <summary>
        /// Actions by other users on the file, formatted the same as the HeadAction field.
        /// </summary>
        public IList<PerforceFileAction> OtherActions
        {
            get
            {
                // A fresh list is built on every read, so callers may modify it without affecting
                // the wrapper or later reads.
                IList<PerforceFileAction> actions = new List<PerforceFileAction>();
                if (_metadata.OtherActions == null)
                {
                    // A null set of other actions becomes an empty list, so callers never have to
                    // check for null.
                    return actions;
                }

                foreach (global::Perforce.P4.FileAction action in _metadata.OtherActions)
                {
                    // Each library action is converted to PerforceFileAction as it is added.
                    actions.Add(action);
                }

                return actions;
            }
        }

        /// <summary>
        /// true if any other users have the file open in their workspaces; otherwise, false.
        /// </summary>
        public bool OtherLock
        {
            get { return _metadata.OtherLock; }
        }
        #endregion Properties
    } // LORVIVIO.Editor.Controls.Perforce.PerforceFileMetadata {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
