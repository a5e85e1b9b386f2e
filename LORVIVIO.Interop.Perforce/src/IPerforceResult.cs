using System;
using System.Collections.Generic;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{

    /// <summary>
    /// Untyped Perforce result interface.
    /// </summary>
    public interface IPerforceResult
    {
        #region Properties
        /// <summary>
        /// Success and the per-severity helpers give callers two ways to check a command's outcome.
        /// </summary>
        bool Success { get; }

        /// <summary>
        /// Perforce command that was run.
        /// </summary>
        String Command { get; }

        /// <summary>
        /// Perforce command arguments.
        /// </summary>
        IEnumerable<String> CommandArguments { get; }

        /// <summary>
        /// Time-stamp of object execution.
        /// </summary>
        DateTime TimeStamp { get; }

        /// <summary>
        /// Perforce files.
        /// </summary>
        FileSpec[] Files { get; }

        /// <summary>
        /// Perforce error files.
        /// </summary>
        FileSpec[] ErroredFiles { get; }

        /// <summary>
        /// Perforce messages.
        /// </summary>
        PerforceMessage[] Messages { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Messages are grouped by severity, with each Has method paired to a matching Get method.
        /// </summary>
        bool HasInfoMessages();
        IEnumerable<PerforceMessage> GetInfoMessages();

        bool HasWarnings();
        IEnumerable<PerforceMessage> GetWarnings();

        bool HasErrors();
        IEnumerable<PerforceMessage> GetErrors();
        #endregion // Methods
    }

    /// <summary>
    /// Typed Perforce result interface.
    /// </summary>
    public interface IPerforceResult<T> : 
        IPerforceResult
    {
        #region Properties
        /// <summary>
        /// The result typed for the command, in addition to the untyped data on the base interface.
        /// </summary>
        T Result { get; }
        #endregion // Properties
    }

} // LORVIVIO.Interop.Perforce namespace
