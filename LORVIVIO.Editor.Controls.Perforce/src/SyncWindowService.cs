using System;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Perforce;
using LORVIVIO.Interop.Perforce;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Works out which of the requested files are out of date and opens a modal sync dialog only
    /// when some are.
    /// </summary>
    public class SyncWindowService : ISyncWindowService
    {
        #region Fields
        private readonly IPerforceService2 _perforceService2;
        private readonly IApplicationInfoProvider _applicationInfoProvider;
        private readonly LORVIVIO.Configuration.IConfigProvider _configProvider;
        private readonly System.Windows.Window _windowOwner;
        #endregion // Fields

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="SyncWindowService"/> class.
        /// </summary>
        public SyncWindowService(IPerforceService2 perforceService2, IApplicationInfoProvider appInfoProvider, LORVIVIO.Configuration.IConfigProvider configProvider, System.Windows.Window owner = null)
        {
            if (perforceService2 == null)
                throw new ArgumentNullException(nameof(perforceService2));

            if (appInfoProvider == null)
                throw new ArgumentNullException(nameof(appInfoProvider));

            if (configProvider == null)
                throw new ArgumentNullException(nameof(configProvider));

            _perforceService2 = perforceService2;
            _applicationInfoProvider = appInfoProvider;
            _configProvider = configProvider;
            _windowOwner = owner;
        }
        #endregion // Constructor(s)

        #region ISyncWindowService Implementation
        /// <summary>
        /// Works out what files need to be synced and shows a dialog to allow the user to sync them.
        /// This dialog can be customized with a complex set of parameters as given in the parameters section.
        /// </summary>
        /// <param name="canCancel">When true, the window should allow the user to cancel a sync in progress.</param>
        /// <param name="showProgress">When true, the window should show the sync's progress.</param>
        public void ShowSyncWindow(IEnumerable<string> filesToUse, 
            bool canCancel = true, bool showProgress = true,
            SyncWindowButtons windowButtons = SyncWindowButtons.SyncCancel)
        {
            // Null or empty input returns at once without touching the server.
            string[] files = (filesToUse != null) ? filesToUse.ToArray() : null;
            if (files == null || !files.Any())
            {
                return;
            }

            // The null-conditional covers a null Where result, and a null array is then passed on
            // to the preview sync.
            FileSpec[] unsyncedFiles = _perforceService2.Where(files)?.Files;
            // The preview sync changes nothing on disk; it only reports which files would be
            // updated.
            PerforceResult result = _perforceService2.Sync(new SyncFilesCmdOptions(SyncFilesCmdFlags.Preview, 0), unsyncedFiles);
            foreach (FileSpec fileSpec in result.Files)
            {
                // Sync latest for this preview
                fileSpec.Version = new HeadRevision();
            }

            // Only show the window if there is outdated files to be synced otherwise
            // user is presented with the option to sync an empty list
            if (result.Files.Any())
            {
                IPerforceServiceSyncOptions syncOptions =
                    new PerforceServiceSyncOptions(new SyncFilesCmdOptions(SyncFilesCmdFlags.None, 0), canCancel, showProgress);

                RsSyncWindow window = new RsSyncWindow(
                    _applicationInfoProvider,
                    _configProvider,
                    _perforceService2,
                    windowButtons,
                    syncOptions,
                    result.Files);

                // A null owner is allowed, in which case the window has no owner.
                window.Owner = _windowOwner; // If a window owner is passed in
                // The call blocks until the dialog closes, and the sync result is not returned to
                // the caller.
                window.ShowDialog();
            }
        }
        #endregion // ISyncWindowService Implementation
    } // LORVIVIO.Editor.Controls.Perforce.SyncWindowService {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
