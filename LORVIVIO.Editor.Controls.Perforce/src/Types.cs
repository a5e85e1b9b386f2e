using System;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Specifies which dialogs are to be suppressed during Perforce calls.
    /// </summary>
    [Flags]
    public enum PerforceDialogFlags
    {
        /// <summary>
        /// No dialogs are to be suppressed.
        /// </summary>
        None = 0,

        /// <summary>
        /// Display no perforce login form when passing invalid credentials.
        /// </summary>
        Login = (1 << 0),

        /// <summary>
        /// Display no perforce retry dialog when the network connection is lost.
        /// </summary>
        ConnectionRetry = (1 << 1),

        /// <summary>
        /// Display no perforce retry dialog when p4 commands take over a certain amount of time.
        /// </summary>
        CommandRetry = (1 << 2),

        /// <summary>
        /// Display no perforce ask dialog when the syncing files for the first time.
        /// </summary>
        CommandSync = (1 << 3),

        /// <summary>
        /// Suppress all the above dialogs.
        /// </summary>
        Default = (Login | ConnectionRetry | CommandRetry | CommandSync),

        /// <summary>
        /// Suppress all the above dialogs.
        /// </summary>
        All = (Login | ConnectionRetry | CommandRetry | CommandSync)
    } // LORVIVIO.Editor.Controls.Perforce.PerforceDialogFlags {Enum}

    /// <summary>
    /// Bit flags that can be combined. All is 15, which also sets bit 3, a bit no named button
    /// uses.
    /// </summary>
    [Flags]
    public enum SyncWindowButtons : int
    {
        /// <summary>
        /// Sync also controls the Preview button, since both are bound to ShowSync.
        /// </summary>
        Sync    = 1 << 0,
        Cancel  = 1 << 1,
        SyncCancel = (Sync | Cancel),
        /// <summary>
        /// Exit closes the dialog and shuts down the whole application.
        /// </summary>
        Exit   = 1 << 2,
        SyncExit = (Sync | Exit),
        SyncCancelExit = (Sync | Cancel | Exit),
        All = 15
    } // LORVIVIO.Editor.Controls.Perforce.SyncWindowButtons {Enum}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
