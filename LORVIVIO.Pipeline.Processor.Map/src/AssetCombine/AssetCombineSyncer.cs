/*
 * Brings a set of files up to date from Perforce through one connection that is opened in the
 * constructor and closed by Dispose. SyncDependencies hands the connection to
 * TrySyncPerforceFiles, which first previews the sync to learn which files are out of date. It
 * then syncs just those depot paths and previews again to warn about any that remain. Failures are
 * logged and reported as a false result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;
using P4API;
using P4API.Exceptions;

namespace LORVIVIO.Pipeline.Processor.Map.AssetCombine
{
    internal class AssetCombineSyncer :
        IDisposable
    {
        #region Constants
        /// <summary>
        /// Log context
        /// </summary>
        private const String LOG_CTX = "AssetCombine Coordinator";
        #endregion // Constants

        #region Private Member Data
        /// <summary>
        /// Taken from the branch's project at construction, shared by every sync call, and
        /// disconnected only in Dispose.
        /// </summary>
        private readonly P4 p4;
        #endregion // Private Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public AssetCombineSyncer(IEngineParameters param)
        {
            this.p4 = param.Branch.Project.SCMConnect();
        }
        #endregion // Constructor(s)

        #region Public Functions
        /// <summary>
        /// Sync the out-of-date files of a set of dependencies (local or depot filenames).
        /// </summary>
        public bool SyncDependencies(IEngineParameters param, IEnumerable<String> filenames)
        {
            // The result is true unless the sync threw; files left out of date still give true.
            return (TrySyncPerforceFiles(param, this.p4, filenames));
        }
        #endregion // Public Functions

        #region Private Functions

        private bool TrySyncPerforceFiles(IEngineParameters param, P4 p4, IEnumerable<String> depotFilenames)
        {
            // Empty input returns true at once, so no Perforce command runs.
            if (!depotFilenames.Any())
                return (true);

            bool success = true;
            try
            {
                List<String> args = new List<String>();
                // "-n" makes sync a preview that lists what would be updated without changing
                // files; the same args are reused for the later recheck.
                args.Add("-n");
                args.AddRange(depotFilenames);

                P4RecordSet results = p4.Run("sync", false, args.ToArray());
                // Only records carrying a depotFile field are kept, so the real sync below works
                // on depot paths even when local names came in.
                List<String> syncFiles = results.Records.Where(record => record.Fields.ContainsKey("depotFile")).Select(record => record.Fields["depotFile"]).ToList();

                int syncFileCount = syncFiles.Count;
                param.Log.MessageCtx(LOG_CTX, "Syncing {0} out-of-date dependencies from Perforce.", syncFileCount.ToString("D"));

                if (syncFileCount > 0)
                {
                    // At most five names are logged; with 12 files, the first five are printed,
                    // then "...".
                    param.Log.MessageCtx(LOG_CTX, "Syncing {0}, ...", String.Join(", ", syncFiles.Take(Math.Min(syncFileCount, 5))));
                    List<String> errors = new List<string>();

                    P4RecordSet syncResults = null;
                    syncResults = p4.Run("sync", false, syncFiles.ToArray());
                    errors.AddRange(syncResults.Errors);
                }

                // See what files still need sync.
                results = p4.Run("sync", false, args.ToArray());
                // A file still listed by the second preview was not brought up to date; this only
                // logs a warning and leaves success true.
                List<String> incorrectRevisionFiles = results.Records.Where(record => record.Fields.ContainsKey("depotFile")).Select(record => record.Fields["depotFile"]).ToList();
                if (incorrectRevisionFiles.Any())
                {
                    param.Log.WarningCtx(LOG_CTX, "{0} files still out-of-date!", incorrectRevisionFiles.Count);
                }
            }
            catch (P4APIExceptions ex)
            {
                param.Log.ExceptionCtx(LOG_CTX, ex, "Perforce exception");
                // Perforce errors and any other exception both end here as a logged false.
                success = false;
            }
            catch (System.Exception ex)
            {
                param.Log.ExceptionCtx(LOG_CTX, ex, "Unhandled exception");
                success = false;
            }

            return (success);
        }

        #endregion // Private Functions

        #region IDisposable Implementation
        /// <summary>
        /// Dispose of Perforce instance.
        /// </summary>
        public void Dispose()
        {
            if (null != this.p4)
            {
                this.p4.Disconnect();
            }
        }
        #endregion // IDisposable Implementation
    }

} // LORVIVIO.Pipeline.Processor.Map.AssetCombine namespace
