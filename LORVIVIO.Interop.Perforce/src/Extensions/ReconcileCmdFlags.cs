using Perforce.P4;
using System;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    /// <summary>
    /// Flags available for p4 reconcile command.
    /// </summary>
    [Flags]
    public enum ReconcileCmdFlags
    {
        /// <summary>
        /// These bit values are internal to the options constructor below and are not the values
        /// the server uses.
        /// </summary>
        Add = 0x01,
        Delete = 0x02,
        Edit = 0x04,
        Preview = 0x08,
        /// <summary>
        /// Force reconciling a filename:rev to a specific file type.
        /// </summary>
        Force = 0x10,
        /// <summary>
        /// Ignore x-ignore.
        /// </summary>
        Ignore = 0x20,
        /// <summary>
        /// Only reconcile when the modification time and file size have changed.
        /// </summary>
        ModTime = 0x40,
    }

    /// <summary>
    /// Options structure for <see cref="ClientExtensions.ReconcileFiles(Client, Connection, ReconcileCmdOptions)"/> method.
    /// </summary>
    /// <remarks>
    /// Enumerate local files in the workspace and schedule the actions required to bring the depot in sync
	/// with the client. Files are opened for add, edit, or delete as appropriate. This command does not detect
	/// when files which are excluded by your client view have been updated in the depot.
    /// </remarks>
    public class ReconcileCmdOptions : Options
    {
        #region Constructors
        public ReconcileCmdOptions(ReconcileCmdFlags flags, int changelist)
        {
            // A negative changelist leaves out "-c", so reconcile uses the default changelist.
            if (changelist >= 0)
                this["-c"] = changelist.ToString();
            // Each flag maps to one command-line switch that takes no value; several flags can be
            // combined.
            if (flags.HasFlag(ReconcileCmdFlags.Add))
                this["-a"] = null;
            if (flags.HasFlag(ReconcileCmdFlags.Delete))
                this["-d"] = null;
            if (flags.HasFlag(ReconcileCmdFlags.Edit))
                this["-e"] = null;
            if (flags.HasFlag(ReconcileCmdFlags.Preview))
                this["-n"] = null;
            if (flags.HasFlag(ReconcileCmdFlags.Force))
                this["-f"] = null;
            if (flags.HasFlag(ReconcileCmdFlags.Ignore))
                this["-I"] = null;
            if (flags.HasFlag(ReconcileCmdFlags.ModTime))
                this["-m"] = null;
        }
        #endregion // Constructure
    }
}
