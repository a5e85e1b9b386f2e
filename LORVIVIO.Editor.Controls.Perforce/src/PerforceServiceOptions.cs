using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Perforce;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Configurables options for the <see cref="LORVIVIO.Editor.Controls.Perforce.PerforceService"/> class.
    /// </summary>
    public class PerforceServiceOptions : PerforceServiceOptionsBase
    {
        /// <summary>
        /// Holds which dialogs are suppressed; every constructor sets it, and SuppressPopups and
        /// DialogFlags both read and write it.
        /// </summary>
        PerforceDialogFlags _dialogFlags;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceServiceOptions"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="workingDirectory">The working directory.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        public PerforceServiceOptions(ILog log, string applicationName, string workingDirectory, TimeSpan commandTimeout)
            : base(log, applicationName, workingDirectory, commandTimeout)
        {
            // Constructors without a dialogFlags argument suppress every dialog by default.
            _dialogFlags = PerforceDialogFlags.All;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceServiceOptions"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        public PerforceServiceOptions(ILog log, string applicationName, TimeSpan commandTimeout)
            : base(log, applicationName, commandTimeout)
        {
            _dialogFlags = PerforceDialogFlags.All;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceServiceOptions"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="workingDirectory">The working directory.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        /// <param name="additionalCallbacks">Additional callbacks to use in the native API.</param>
        public PerforceServiceOptions(
            ILog log, 
            string applicationName, 
            string workingDirectory, 
            TimeSpan commandTimeout,
            IEnumerable<IPerforceServiceCallbackFunc> additionalCallbacks)
            : base(log, applicationName, workingDirectory, commandTimeout, additionalCallbacks)
        {
            _dialogFlags = PerforceDialogFlags.All;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceServiceOptions"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="workingDirectory">The working directory.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        /// <param name="dialogFlags">Flags indicating which perforce dialogs are to be suppressed.</param>
        public PerforceServiceOptions(
            ILog log, 
            string applicationName, 
            string workingDirectory, 
            TimeSpan commandTimeout,
            PerforceDialogFlags dialogFlags)
            : base(log, applicationName, workingDirectory, commandTimeout)
        {
            _dialogFlags = dialogFlags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceServiceOptions"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="workingDirectory">The working directory.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        /// <param name="dialogFlags">Flags indicating which perforce dialogs are to be suppressed.</param>
        /// <param name="additionalCallbacks">Additional callbacks to use in the native API.</param>
        public PerforceServiceOptions(
            ILog log, 
            string applicationName, 
            string workingDirectory, 
            TimeSpan commandTimeout,
            PerforceDialogFlags dialogFlags, 
            IEnumerable<IPerforceServiceCallbackFunc> additionalCallbacks)
            : base(log, applicationName, workingDirectory, commandTimeout, additionalCallbacks)
        {
            _dialogFlags = dialogFlags;
        }
        #endregion // Constructors

        /// <summary>
        /// If true, suppress all modal popups in Perforce. This is useful for automated processes.
        /// </summary>
        [Obsolete("Use DialogFlags property instead.")]
        public bool SuppressPopups
        {
            // The getter reports true only when every dialog is suppressed, and the setter maps true
            // to All. Setting true and reading back therefore returns true, so callers may
            // round-trip this value.
            get { return (_dialogFlags == PerforceDialogFlags.All); }
            set
            {
                if (value)
                {
                    // True maps to suppressing every dialog.
                    _dialogFlags = PerforceDialogFlags.All;
                }
                else
                {
                    // False maps to suppressing none.
                    _dialogFlags = PerforceDialogFlags.None;
                }
            }
        }

        /// <summary>
        /// Flags indicating which Perforce dialogs are to be suppressed.
        /// </summary>
        public PerforceDialogFlags DialogFlags
        {
            get { return _dialogFlags; }
            set { _dialogFlags = value; }
        }
    } // LORVIVIO.Editor.Controls.Perforce.PerforceServiceOptions {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
