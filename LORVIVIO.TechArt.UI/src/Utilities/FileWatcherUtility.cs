using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.Base.Extensions;


namespace LORVIVIO.TechArt.UI.Utilities
{
    /// <summary>
    /// Wrapper class for all file system watcher methods, this ensures that they are all
    /// executed on the same thread saving us from many headaches surrounding accessing
    /// shared data structures.
    /// </summary>
    public class FileWatcherUtility
    {
        #region Fields
        private readonly SynchronizedCollection<WatchedFile> _filesToWatch;
        private readonly SynchronizedCollection<FileSystemWatcher> _watchers;
        /// <summary>
        /// These locks are the SyncRoots of the collections, so a lock here also excludes the
        /// collection's own Add.
        /// </summary>
        private object _systemWatcherLock = new object();
        private object _watchedLock = new object();
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcherUtility"/> class.
        /// This initializing a shared synchronized collection for the watchers and for the watched files.
        /// </summary>
        public FileWatcherUtility()
        {
            _filesToWatch = new SynchronizedCollection<WatchedFile>(_watchedLock);
            _watchers = new SynchronizedCollection<FileSystemWatcher>(_systemWatcherLock);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcherUtility"/> class.
        /// This initializing a shared synchronized collection for the watchers and for the watched files.
        /// Then adds the specified file system watcher.
        /// </summary>
        /// <param name="watcher">
        /// The watcher to add to the list of watchers.
        /// </param>
        public FileWatcherUtility(FileSystemWatcher watcher)
        {
            _filesToWatch = new SynchronizedCollection<WatchedFile>(_watchedLock);
            _watchers = new SynchronizedCollection<FileSystemWatcher>(_systemWatcherLock);
            AddWatcher(watcher);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcherUtility"/> class.
        /// This initializing a shared synchronized collection for the watchers and for the watched files.
        /// Then adds a range of file system watchers.
        /// </summary>
        /// <param name="watchers">
        /// The file system watchers to add.
        /// </param>
        public FileWatcherUtility(FileSystemWatcher[] watchers)
        {
            _filesToWatch = new SynchronizedCollection<WatchedFile>(_watchedLock);
            _watchers = new SynchronizedCollection<FileSystemWatcher>(_systemWatcherLock);

            // Each watcher is subscribed and enabled as it is added. Events can therefore arrive
            // before the constructor returns.
            watchers.ForEach(AddWatcher);
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Adds the specified <see cref="FileSystemWatcher"/> to the list of watchers.
        /// </summary>
        /// <param name="watcher">
        /// The watcher to add to the list.
        /// </param>
        public void AddWatcher(FileSystemWatcher watcher)
        {
            _watchers.Add(watcher);
            watcher.Created += FileWatcherChanged;
            watcher.Deleted += FileWatcherChanged;
            watcher.Changed += FileWatcherChanged;
            watcher.Renamed += FileWatcherChanged;
            // Enabled last, so no event fires before all four handlers are attached.
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Adds the file watcher via a task
        /// </summary>
        /// <param name="fileSystemWatcher">The watcher</param>
        /// <returns>A task</returns>
        public Task AddWatcherAsync(FileSystemWatcher fileSystemWatcher)
        {
            // Runs on the thread pool. It relies on the synchronized collection for thread safety.
            return Task.Run(() => AddWatcher(fileSystemWatcher));
        }

        /// <summary>
        /// Gets the watched file for the specified file path, if no watched file currently exists
        /// one is created with the default values.
        /// </summary>
        /// <param name="filepath">
        /// The filepath to find the watched file for.
        /// </param>
        /// <returns></returns>
        public WatchedFile GetWatchedFile(String filepath)
        {
            if (filepath == null)
            {
                return null;
            }

            string safeFilePath = SafeString(filepath);

            WatchedFile watchedFile;
            lock (_watchedLock)
            {
                // Keys are normalised, so paths that differ only in case or slash direction share
                // one entry.
                watchedFile = _filesToWatch.FirstOrDefault(x => x.FilePath == safeFilePath);
            }

            // The lookup and the add are not done under one lock. Two threads asking for the same
            // new path can each create an entry, and events then reach only the first one found.
            if (watchedFile == null)
            {
                watchedFile = new WatchedFile(safeFilePath);
                _filesToWatch.Add(watchedFile);
            }

            return watchedFile;
        }

        private void FileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // Import thing to note here is that the file path attached to the generated event arg
            // is not lowercase where the shell namespace uses an all lower case system hence
            // why we need to work around the issue
            string safeFilePath = SafeString(e.FullPath);

            WatchedFile watchedFile;
            lock (_watchedLock)
            {
                watchedFile = _filesToWatch.FirstOrDefault(x => x.FilePath == safeFilePath);
            }

            // Events for paths nobody asked about are dropped. For a rename, only the new path is
            // looked up.
            watchedFile?.OnFileChanged(e);
        }

        private string SafeString(string path)
        {
            // For example, "C:\\Art\\A.png" becomes "c:/art/a.png".
            return path.ToLower().Replace('\\', '/');
        }
        #endregion Methods

        #region Helper Classes
        /// <summary>
        /// Represents a single file that is being watched by the calling object.
        /// </summary>
        public class WatchedFile
        {
            #region Constructor
            /// <summary>
            /// Initializes a new instance of the <see cref="WatchedFile"/> class.
            /// </summary>
            /// <param name="filePath">
            /// Full file path to the file this object is related too.
            /// </param>
            public WatchedFile(string filePath)
            {
                FilePath = filePath;
            }
            #endregion Constructor

            #region Properties
            /// <summary>
            /// Gets the full file path that this watched file object is representing.
            /// </summary>
            public String FilePath { get; }
            #endregion Properties

            #region Event Handlers
            /// <summary>
            /// Occurs when the watched file changes.
            /// </summary>
            public event EventHandler<FileSystemEventArgs> FileChanged;

            /// <summary>
            /// Invokes the file changed event.
            /// </summary>
            /// <param name="changeType">
            /// The file system event arguments that represent what has changed.
            /// </param>
            public void OnFileChanged(FileSystemEventArgs changeType)
            {
                FileChanged?.Invoke(this, changeType);
            }
            #endregion Event Handlers
        }
        #endregion Helper Classes
    }
}
