using System;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Controls.Perforce.Resources;
using LORVIVIO.Interop.Perforce;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Represents the data-context for an <see cref="RsSyncWindow"/>.
    /// </summary>
    internal class SyncWindowContext : LORVIVIO.Editor.NotifyPropertyChangedBase
    {
        #region Fields
        private IEnumerable<FileSpec> _paths;
        private bool _showSync;
        private bool _showCancel;
        private bool _showExit;
        #endregion // Fields

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="SyncWindowContext"/> class.
        /// </summary>
        public SyncWindowContext(IProductInfoService appInfoProvider, SyncWindowButtons windowButtons, IEnumerable<FileSpec> fileSpecs)
        {
            // Set Paths
            this.Paths = new List<FileSpec>(fileSpecs);

            // Show/Hide Buttons
            this.ShowSync = windowButtons.HasFlag(SyncWindowButtons.Sync);
            // Each button is shown only when its flag is set; combined values such as SyncCancel
            // set several.
            this.ShowCancel = windowButtons.HasFlag(SyncWindowButtons.Cancel);
            this.ShowExit = windowButtons.HasFlag(SyncWindowButtons.Exit);

            // Set the Window Title and (non-editable) Message
            this.WindowTitle = appInfoProvider.ProductName + " Perforce File Sync";

            // fileSpecs is enumerated again here, so a null argument throws in the List
            // constructor above.
            this.WindowMessage = String.Format("{0} has requested to sync {1} files from Perforce.",
                appInfoProvider.ProductName, fileSpecs.Count());
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Gets the title of the window that this data-context represents.
        /// </summary>
        public String WindowTitle { get; private set; }

        /// <summary>
        /// Gets the message of the window that this data-context represents.
        /// </summary>
        public String WindowMessage { get; private set; }

        /// <summary>
        /// List of paths to sync from perforce.
        /// </summary>
        public IEnumerable<FileSpec> Paths
        {
            get { return _paths; }
            set { this.SetProperty(ref this._paths, value); }
        }

        /// <summary>
        /// Control visibility for the Sync button.
        /// </summary>
        public bool ShowSync
        {
            get { return this._showSync; }
            set { this.SetProperty(ref this._showSync, value); }
        }

        /// <summary>
        /// Control visibility for the Cancel button.
        /// </summary>
        public bool ShowCancel
        {
            get { return this._showCancel; }
            set { this.SetProperty(ref this._showCancel, value); }
        }

        /// <summary>
        /// Control visibility for the Exit button.
        /// </summary>
        public bool ShowExit
        {
            get { return this._showExit; }
            set { this.SetProperty(ref this._showExit, value); }
        }

        #endregion // Properties
    } // LORVIVIO.Editor.Controls.Perforce.SyncWindowContext {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
