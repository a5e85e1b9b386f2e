using System;
using System.Collections.Generic;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Perforce service: connections, shared sessions and timeout scopes, and the file commands
    /// that give a PerforceResult.
    /// </summary>
    public interface IPerforceService2 : IDisposable
    {
        #region Properties
        /// <summary>
        /// Upper-level command timeout (any command invoked by the Service).
        /// </summary>
        TimeSpan CommandTimeout { get; }

        /// <summary>
        /// Workspace working directory.
        /// </summary>
        String WorkingDirectory { get; }

        /// <summary>
        /// Perforce connection port (used to form IPerforceConnectionContext).
        /// </summary>
        String PerforceConnectionPort { get; }
        #endregion // Properties

        #region Connections and Sessions
        IPerforceConnectionContext CreateConnection();
        IPerforceService2 CreateSession();
        IPerforceService2 CreateSession(String workingDir);
        IPerforceTimeoutContext CreateTimeoutContext(TimeSpan timeout);
        #endregion // Connections and Sessions

        #region Commands
        PerforceResult Sync(SyncFilesCmdOptions options, params FileSpec[] fileSpecs);
        PerforceResult Sync(IPerforceServiceSyncOptions options, params FileSpec[] fileSpecs);
        PerforceResult Where(params String[] filenames);
        PerforceResult Where(params FileSpec[] fileSpecs);
        PerforceResult<IList<MapAwareFileSpec>> WhereWithMappings(params String[] filenames);
        #endregion // Commands
    }

} // LORVIVIO.Interop.Perforce namespace
