using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Perforce;
using LORVIVIO.TechArt.Interop.Perforce.Extensions;
using DepotPath = Perforce.P4.DepotPath;

namespace LORVIVIO.TechArt.Interop.Perforce
{
    public class CachedPerforceSession : PerforceSession
    {
        /// <summary>
        /// The cache is static, so every instance shares it and a path synced by one session is
        /// skipped by all the others.
        /// </summary>
        private static readonly HashSet<(string depotPath, Regex regex)> _syncedDepotPaths = new HashSet<(string depotPath, Regex regex)>();
        private bool _refreshCacheAutomatically;
        private int _refreshCacheInterval = -1;
        private Timer _refreshCachedPathsTimer;

        public bool RefreshCacheAutomatically
        {
            get => _refreshCacheAutomatically;
            set
            {
                _refreshCacheAutomatically = value;
                UpdateCachedPathsTimer();
            }
        }

        public int RefreshCacheInterval
        {
            get => _refreshCacheInterval;
            set
            {
                _refreshCacheInterval = value;
                UpdateCachedPathsTimer();
            }
        }

        public CachedPerforceSession(P4 p4, ILog log, string applicationName)
            : base(p4, log, applicationName)
        {
            // nothing to do
        }

        public CachedPerforceSession(PerforceSession perforceSession)
            : base(perforceSession)
        {
            // nothing to do
        }

        public override void Sync(FileSpecArgs fileSpecArgs, SyncBehaviour syncBehaviour = SyncBehaviour.Normal, int? maxItems = default, CancellationToken cancellationToken = default)
        {
            // The override always goes through the cache, so callers who need to bypass it must
            // use the overload that takes ignoreCache.
            Sync(fileSpecArgs, false, syncBehaviour, maxItems, cancellationToken);
        }

        public void RefreshCachedPaths()
        {
            // remove any depot paths that are not synced to the latest revision
            lock (_syncedDepotPaths)
                _syncedDepotPaths.RemoveWhere(depotPath => !OnLatest(depotPath.depotPath));
        }

        public void Sync(FileSpecArgs fileSpecArgs, bool ignoreCache, SyncBehaviour syncBehaviour = SyncBehaviour.Normal, int? maxItems = default, CancellationToken cancellationToken = default)
        {
            FileSpecArg[] fileSpecArgsArray;
            // A forced sync or ignoreCache sends every spec, but the specs are still added to the
            // cache afterwards.
            if (ignoreCache || syncBehaviour == SyncBehaviour.Force)
            {
                fileSpecArgsArray = fileSpecArgs.ToArray();
            }
            else
            {
                // remove any file spec args that are already present and not out of date in the cache
                // file spec args with version specifications are always synced so leave them.
                lock (_syncedDepotPaths)
                    fileSpecArgsArray = fileSpecArgs
                        .Where(fileSpecArg => fileSpecArg.VersionSpec != null || _syncedDepotPaths.None(syncedDepotPathRegex => syncedDepotPathRegex.regex.IsMatch(fileSpecArg.ToFileSpec(P4).DepotPath.Path)))
                        .ToArray();

                // If every spec is already cached, the base sync is never called.
                if (fileSpecArgsArray.None())
                    return;
            }

            // sync everything that is needed
            base.Sync(fileSpecArgsArray, syncBehaviour, maxItems, cancellationToken);

            // add any paths with no version spec to the cache
            foreach (FileSpecArg fileSpecArg in fileSpecArgsArray)
            {
                // Specs with a version spec are never cached because they ask for a specific
                // revision rather than the latest one.
                if (fileSpecArg.VersionSpec != null)
                    continue;

                DepotPath depotPath = fileSpecArg.ToFileSpec(P4).DepotPath;
                lock (_syncedDepotPaths)
                    _syncedDepotPaths.Add((depotPath.Path, depotPath.AsRegex()));
            }
        }

        private void UpdateCachedPathsTimer()
        {
            // Both conditions are required. An interval of -1, which is the default, keeps
            // refreshing off even when RefreshCacheAutomatically is true.
            if (RefreshCacheAutomatically && RefreshCacheInterval != -1)
            {
                if (_refreshCachedPathsTimer != null)
                {
                    _refreshCachedPathsTimer.Change(RefreshCacheInterval, RefreshCacheInterval);
                    return;
                }
                // The timer is created only once and is reused through Change afterwards. Its
                // callback runs on a thread-pool thread, so every access to the set is made
                // under a lock on the set.
                _refreshCachedPathsTimer = new Timer(e => RefreshCachedPaths(), null, RefreshCacheInterval, RefreshCacheInterval);
                return;
            }
            // Passing -1 for both arguments stops the timer without disposing it, so switching
            // refresh back on later restarts this same timer.
            _refreshCachedPathsTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
