using System;
using Perforce.P4;
using LORVIVIO.Interop.Perforce;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Configurables options for the <see cref="LORVIVIO.Editor.Controls.Perforce.PerforceService"/> class.
    /// </summary>
    public class PerforceServiceSyncOptions : IPerforceServiceSyncOptions
    {
        #region Fields
        /// <summary>
        /// Default sync options (used when none are passed in)
        /// </summary>
        public static readonly IPerforceServiceSyncOptions Default = new PerforceServiceSyncOptions
            {
                SyncOptions =
                    new SyncFilesCmdOptions(SyncFilesCmdFlags.None),
                CanCancel = true,
                ShowProgress = true
            };
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Private so that only the static Default can use the object initializer with a
        /// null-checked SyncOptions.
        /// </summary>
        PerforceServiceSyncOptions()
        {
        }

        public PerforceServiceSyncOptions(SyncFilesCmdOptions options, bool canCancel, bool showProgress)
        {
            // SyncOptions must never be null, since it is passed straight to the sync command.
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            this.SyncOptions = options;
            this.CanCancel = canCancel;
            this.ShowProgress = showProgress;
        }
        #endregion // Constructors

        #region IPerforceServiceSyncOptions Implementation
        /// <summary>
        /// Interop sync options.
        /// </summary>
        public global::Perforce.P4.SyncFilesCmdOptions SyncOptions { get; private set; }
        
        /// <summary>
        /// Cancellation of sync.
        /// </summary>
        public bool CanCancel { get; private set; }

        /// <summary>
        /// Show progress of sync.
        /// </summary>
        public bool ShowProgress { get; private set; }
        #endregion // IPerforceServiceSyncOptions Implementation
    } // LORVIVIO.Editor.Controls.Perforce.PerforceServiceSyncOptions {Class}
}
