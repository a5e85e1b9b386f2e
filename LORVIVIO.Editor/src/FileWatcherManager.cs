namespace LORVIVIO.Editor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq.Expressions;

    /// <summary>
    /// Watches registered files and raises events when their modified time or read-only
    /// flag changes.
    /// </summary>
    public class FileWatcherManager
    {
        #region Fields
        /// <summary>
        /// There is one watcher per directory and file name pair, keyed by the lowercased strings
        /// so that paths differing only in case share one watcher.
        /// </summary>
        private Dictionary<Key, FileSystemWatcher> _cache;

        /// <summary>
        /// Holds the last known read-only flag and write time for each file, keyed by the
        /// lowercased path so lookups ignore case.
        /// </summary>
        private Dictionary<string, CurrentValues> _currentValues;

        /// <summary>
        /// Holds lowercased full paths whose modified-time events are hidden. Because it is a set,
        /// suspensions of the same path do not nest, and disposing any one scope lifts it.
        /// </summary>
        private HashSet<string> _suspendedChangePaths;

        /// <summary>
        /// Guards the cache, the stored values and the suspended paths.
        /// </summary>
        private readonly object _syncRoot = new object();
        #endregion
        
        #region Events
        /// <summary>
        /// Occurs when the modified time of a watched file changes.
        /// </summary>
        public event EventHandler<ModifiedTimeChangedEventArgs> ModifiedTimeChanged;

        /// <summary>
        /// Occurs when the read-only flag of a watched file changes.
        /// </summary>
        public event EventHandler<ReadOnlyChangedEventArgs> ReadOnlyFlagChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcherManager"/> class.
        /// </summary>
        public FileWatcherManager()
        {
            _cache = new Dictionary<Key, FileSystemWatcher>();
            _currentValues = new Dictionary<string, CurrentValues>();
            _suspendedChangePaths = new HashSet<string>();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Registers the specified full path so that the manager will track it.
        /// </summary>
        public void RegisterFile(String fullPath)
        {
            String dir = Path.GetDirectoryName(fullPath);
            String file = Path.GetFileName(fullPath);
            Key key = new Key(Path.GetDirectoryName(fullPath.ToLowerInvariant()), Path.GetFileName(fullPath.ToLowerInvariant()));

            FileSystemWatcher watcher = null;
            lock (_syncRoot)
            {
                // Registering a path that is already watched does nothing.
                if (!_cache.TryGetValue(key, out watcher))
                {
                    // The file name is used as the filter, so only that one file in that directory
                    // raises events.
                    watcher = new FileSystemWatcher(dir, file);
                    watcher.IncludeSubdirectories = false;
                    // Attributes reports changes to the read-only flag; LastWrite reports content
                    // writes.
                    watcher.NotifyFilter = NotifyFilters.Attributes | NotifyFilters.LastWrite;
                    watcher.Changed += OnWatcherChanged;
                    watcher.EnableRaisingEvents = true;

                    _cache.Add(key, watcher);

                    FileInfo fi = new FileInfo(fullPath);
                    CurrentValues values = new CurrentValues();
                    // For a missing file, the baseline stays not read-only and takes the registration
                    // time as its write time.
                    if (fi.Exists)
                    {
                        values.IsReadOnly = fi.IsReadOnly;
                        values.LastWriteTimeUtc = fi.LastWriteTimeUtc.Ticks;
                    }

                    _currentValues.Add(fullPath.ToLowerInvariant(), values);
                }
            }
        }

        /// <summary>
        /// Suspends any events raised by the specified file watcher.
        /// </summary>
        public DisposableObject SuspendChangeEvent(String fullPath)
        {
            return new SuspendChangeEventScope(fullPath, this);
        }

        /// <summary>
        /// Unregisters the specified full path so that the manager no longer track it.
        /// </summary>
        public void UnregisterFile(String fullPath)
        {
            String dir = Path.GetDirectoryName(fullPath);
            String file = Path.GetFileName(fullPath);
            Key key = new Key(Path.GetDirectoryName(fullPath.ToLowerInvariant()), Path.GetFileName(fullPath.ToLowerInvariant()));

            FileSystemWatcher watcher = null;
            lock (_syncRoot)
            {
                if (_cache.TryGetValue(key, out watcher))
                {
                    // The handler is detached and events are disabled before the watcher is disposed
                    // at the end of the block.
                    using (watcher)
                    {
                        watcher.Changed -= OnWatcherChanged;
                        watcher.EnableRaisingEvents = false;
                    }

                    _cache.Remove(key);
                }

                if (_currentValues.ContainsKey(fullPath.ToLowerInvariant()))
                {
                    _currentValues.Remove(fullPath.ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Called when the filesystem watcher detects a change in a file it watches.
        /// NOTE: This is called twice for each server side write event that performs the full
        /// write checkout.
        /// </summary>
        private void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // This runs on a thread-pool thread for each Changed notification.
            bool firstTimeDetected = false;
            bool changeDetected = false;
            bool isSuspended = false;

            bool isReadOnly = false;
            long dateModifiedTick = 0;

            string filePath = e.FullPath.ToLowerInvariant();
            lock (_syncRoot)
            {
                // The set holds lowercased GetFullPath results, so the event path is normalised the
                // same way before the test.
                if (_suspendedChangePaths.Contains(Path.GetFullPath(filePath)))
                {
                    isSuspended = true;
                }

                CurrentValues currentValues = new CurrentValues();
                if (!_currentValues.TryGetValue(filePath.ToLowerInvariant(), out currentValues))
                {
                    // A path with no stored baseline raises both events.
                    firstTimeDetected = true;
                    changeDetected = true;
                }
                else
                {
                    FileInfo fi = new FileInfo(filePath);
                    if (currentValues.IsReadOnly != fi.IsReadOnly)
                    {
                        // A changed read-only flag raises ReadOnlyFlagChanged even when the write time
                        // moved by less than the threshold.
                        firstTimeDetected = true;
                    }

                    // This is a workaround to the double change event when a server side write happens, normally
                    // the two events happen within the same minute of ~03 (63450201301168917).
                    dateModifiedTick = fi.LastWriteTimeUtc.Ticks - currentValues.LastWriteTimeUtc;
                    // 250 ms is 2,500,000 ticks of 100 ns. For example, a second event whose write
                    // time is 0.1 s (1,000,000 ticks) from the stored one is treated as the same
                    // write.
                    long millisecondTicks = TimeSpan.FromMilliseconds(250).Ticks;
                    if (Math.Abs(dateModifiedTick) > millisecondTicks)
                    {
                        changeDetected = true;
                    }

                    // The baseline only moves forward while the file exists, so a deleted file keeps
                    // its last known values.
                    if (fi.Exists)
                    {
                        isReadOnly = fi.IsReadOnly;
                        currentValues.IsReadOnly = fi.IsReadOnly;
                        currentValues.LastWriteTimeUtc = fi.LastWriteTimeUtc.Ticks;
                        this._currentValues[filePath] = currentValues;
                    }
                }
            }

            if (!changeDetected && !firstTimeDetected)
            {
                return;
            }

            if (changeDetected)
            {
                // Suspension hides only the modified-time event; read-only changes are still
                // reported.
                if (!isSuspended)
                {
                    var removeModifiedTimeDebugTest = this.ModifiedTimeChanged;
                    if (removeModifiedTimeDebugTest != null)
                    {
                        removeModifiedTimeDebugTest(this, new ModifiedTimeChangedEventArgs(e.FullPath));
                    }
                }
            }

            if (firstTimeDetected)
            {
                EventHandler<ReadOnlyChangedEventArgs> handler = ReadOnlyFlagChanged;
                if (handler != null)
                {
                    // The old value passed is taken to be the inverse of the new one.
                    handler(this, new ReadOnlyChangedEventArgs(!isReadOnly, isReadOnly, e.FullPath));
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the last known read-only flag and write time of a watched file.
        /// </summary>
        private class CurrentValues
        {
            #region Fields
            private bool _isReadOnly;
            private long _lastWriteTimeUtc;
            #endregion

            #region Constructors
            public CurrentValues()
            {
                _isReadOnly = false;
                // A new instance takes the current time as its write time, so a file never seen
                // before is compared against the moment its entry was created.
                _lastWriteTimeUtc = DateTime.UtcNow.Ticks;
            }
            #endregion

            #region Properties
            public bool IsReadOnly
            {
                get { return this._isReadOnly; }
                set { this._isReadOnly = value; }
            }

            public long LastWriteTimeUtc
            {
                get { return this._lastWriteTimeUtc; }
                set { this._lastWriteTimeUtc = value; }
            }
            #endregion
        } // LORVIVIO.Editor.FileWatcherManager.CurrentValues {Class}

        /// <summary>
        /// The directory and filter pair a watcher is cached by.
        /// </summary>
        private class Key : Tuple<string, string>
        {
            #region Constructors
            public Key(string directory, string filter)
                : base(directory, filter)
            {
            }
            #endregion
        } // LORVIVIO.Editor.FileWatcherManager.Key {Class}

        /// <summary>
        /// Suspends the modified time change event for a file until disposed.
        /// </summary>
        private class SuspendChangeEventScope : DisposableObject
        {
            #region Fields
            private string _fullPath;
            private FileWatcherManager _manager;
            #endregion

            #region Constructors
            public SuspendChangeEventScope(String fullPath, FileWatcherManager manager)
            {
                if (manager == null)
                {
                    throw new SmartArgumentNullException(() => manager);
                }

                if (fullPath == null)
                {
                    // A null path gives a scope that suspends nothing and whose dispose does
                    // nothing.
                    return;
                }

                // The path is normalised to a full path so it matches the GetFullPath test in
                // OnWatcherChanged.
                this._fullPath = System.IO.Path.GetFullPath(fullPath);
                this._manager = manager;
                lock (this._manager._syncRoot)
                {
                    this._manager._suspendedChangePaths.Add(this._fullPath.ToLowerInvariant());
                }
            }
            #endregion

            #region Methods
            protected override void DisposeManagedResources()
            {
                if (this._manager == null)
                {
                    return;
                }

                FileInfo fi = new FileInfo(this._fullPath);
                CurrentValues values = new CurrentValues();
                // The baseline write time becomes the moment the scope ends, so later events are
                // compared with that time rather than the time before the suspension.
                values.LastWriteTimeUtc = DateTime.UtcNow.Ticks;
                if (fi.Exists)
                {
                    values.IsReadOnly = fi.IsReadOnly;
                }
                else
                {
                    values.IsReadOnly = false;
                }

                lock (this._manager._syncRoot)
                {
                    this._manager._suspendedChangePaths.Remove(this._fullPath.ToLowerInvariant());
                    // Only a path that is still registered is updated; otherwise no entry is added.
                    if (this._manager._currentValues.ContainsKey(this._fullPath.ToLowerInvariant()))
                    {
                        this._manager._currentValues[this._fullPath.ToLowerInvariant()] = values;
                    }
                }
            }
            #endregion
        } // LORVIVIO.Editor.FileWatcherManager.SuspendChangeEventScope {Class}
    } // LORVIVIO.Editor.FileWatcherManager {Class}
} // LORVIVIO.Editor {Namespace}
