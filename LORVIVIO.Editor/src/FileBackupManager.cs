/*
 * Keeps periodic backup copies of modified documents in one directory and deletes each copy once
 * its document is saved or unregistered. Documents are held through weak references, and a lock
 * guards the registration list and the directory. A repeating timer starts when the first document
 * registers and stops when the list becomes empty. On each tick it stops itself, copies the list
 * under the lock, writes the backups without holding the lock, and then starts again. A backup is
 * named "~Backup." plus the document's file name, so C:\work\map.xml is backed up as
 * ~Backup.map.xml inside the backup directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Used to ensure that registered ISaveableItems have their backup file updated on a regular basis.
    /// </summary>
    public class FileBackupManager : DisposableObject
    {
        private string _backupDirectory;
        private TimeSpan _interval;
        /// <summary>
        /// Weak references let a registered document be collected. Collected entries are skipped
        /// during backups and dropped by UnregisterAll.
        /// </summary>
        private List<WeakReference<ISaveableDocument>> _registeredItems;
        private Object _syncObject;
        /// <summary>
        /// AutoReset is on, but StartBackup stops the timer and restarts it in its finally block,
        /// so ticks do not overlap.
        /// </summary>
        System.Timers.Timer _timer;

        public FileBackupManager(TimeSpan interval, String backupDirectory)
        {
            _syncObject = new object();
            _registeredItems = new List<WeakReference<ISaveableDocument>>();
            _interval = interval;
            _backupDirectory = backupDirectory;
            // The timer period is read from the interval only here. The Interval setter stores the
            // new value but does not touch the timer.
            _timer = new Timer(interval.TotalMilliseconds);
            _timer.AutoReset = true;
            _timer.Elapsed += StartBackup;
        }

        /// <summary>
        /// The directory where the backups will be stored.
        /// </summary>
        public String BackupDirectory
        {
            get
            {
                return _backupDirectory;
            }
            set
            {
                lock (_syncObject)
                {
                    // The directory is fixed while anything is registered, because the backup
                    // paths for deletion are rebuilt from the current directory.
                    if (_registeredItems.Count > 0)
                    {
                        throw new NotSupportedException("Cannot change backup directory while items are registered.");
                    }
                    _backupDirectory = value;
                }
            }
        }

        /// <summary>
        /// The current interval between backup attempts.
        /// </summary>
        public TimeSpan Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                _interval = value;
            }
        }

        /// <summary>
        /// Registers an ISaveableItem with this backup manager.
        /// </summary>
        public void RegisterFile(ISaveableDocument saveableItem)
        {
            if (saveableItem == null)
            {
                return;
            }

            lock (_syncObject)
            {
                // Registering the same document twice adds two entries and subscribes the saved
                // handler twice.
                _registeredItems.Add(new WeakReference<ISaveableDocument>(saveableItem));
                saveableItem.Saved += OnRegisteredItemSaved;
                // The timer starts only when the count goes from zero to one, so later
                // registrations leave the running timer alone.
                if (_registeredItems.Count == 1)
                {
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Unregisters all ISaveableItems with this backup manager.
        /// </summary>
        public void UnregisterAll()
        {
            lock (_syncObject)
            {
                while (_registeredItems.Count > 0)
                {
                    WeakReference<ISaveableDocument> singleRef = _registeredItems[0];
                    ISaveableDocument saveableItem = null;
                    // The first entry is removed on both branches, so the loop shrinks the list by
                    // one on each pass and ends.
                    if (singleRef.TryGetTarget(out saveableItem))
                    {
                        saveableItem.Saved -= OnRegisteredItemSaved;
                        _registeredItems.Remove(singleRef);

                        String filePath = saveableItem.FullPath;
                        String backupFileName = "~Backup." + Path.GetFileName(filePath);
                        filePath = Path.Combine(_backupDirectory, backupFileName);
                        FileInfo fi = new FileInfo(filePath);

                        if (fi.Exists)
                        {
                            File.Delete(filePath);
                            // The directory is removed once its last backup is gone. A failure
                            // here, such as a file appearing in the meantime, is ignored.
                            if (Directory.GetFiles(_backupDirectory).Length == 0)
                            {
                                try
                                {
                                    Directory.Delete(_backupDirectory);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // A collected document has no path left, so its entry is dropped without
                        // deleting any file.
                        _registeredItems.RemoveAt(0);
                    }
                }
                _timer.Stop();
            }
        }

        /// <summary>
        /// Unregisters an ISaveableItem from this backup manager.
        /// </summary>
        public void UnregisterFile(ISaveableDocument saveableItem)
        {
            if (saveableItem == null)
            {
                return;
            }

            lock (_syncObject)
            {
                foreach (WeakReference<ISaveableDocument> singleRef in _registeredItems)
                {
                    ISaveableDocument potential = null;
                    if (singleRef.TryGetTarget(out potential))
                    {
                        if (saveableItem == potential)
                        {
                            saveableItem.Saved -= OnRegisteredItemSaved;
                            // Removing from the list invalidates the foreach enumerator. The break
                            // below leaves the loop before it advances again.
                            _registeredItems.Remove(singleRef);

                            String filePath = saveableItem.FullPath;
                            String backupFileName = "~Backup." + Path.GetFileName(filePath);
                            filePath = Path.Combine(_backupDirectory, backupFileName);
                            FileInfo fi = new FileInfo(filePath);

                            if (fi.Exists)
                            {
                                File.Delete(filePath);
                                if (Directory.GetFiles(_backupDirectory).Length == 0)
                                {
                                    try
                                    {
                                        Directory.Delete(_backupDirectory);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            break;
                        }
                    }
                }

                // The timer keeps running while other documents are registered. It stops only when
                // the list is empty.
                if (_registeredItems.Count == 0)
                {
                    _timer.Stop();
                }
            }
        }

        /// <summary>
        /// Disposes all the managed resources contained in this class.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            if (_timer != null)
            {
                // The empty using block only disposes the timer.
                using (_timer)
                {
                }
            }
        }

        /// <summary>
        /// Called by the timer to save out scratch files for all registered saveable items.
        /// </summary>
        private void StartBackup(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stopping first keeps a slow backup run from overlapping the next tick.
                _timer.Stop();

                List<WeakReference<ISaveableDocument>> backupDocuments;
                String backupDirectory= null;
                lock (_syncObject)
                {
                    // A copy of the list lets the files be written without holding the lock, while
                    // registrations may change.
                    backupDocuments = new List<WeakReference<ISaveableDocument>>(_registeredItems);
                    backupDirectory = this.BackupDirectory;
                }

                if (!Directory.Exists(backupDirectory))
                {
                    Directory.CreateDirectory(backupDirectory);
                }

                foreach (WeakReference<ISaveableDocument> singleRef in backupDocuments)
                {
                    ISaveableDocument saveableDoc = null;
                    // Documents that have been collected or have no unsaved changes get no new
                    // backup.
                    if (!singleRef.TryGetTarget(out saveableDoc) || !saveableDoc.IsModified)
                    {
                        continue;
                    }

                    String filePath = saveableDoc.FullPath;
                    String backupFileName = "~Backup." + Path.GetFileName(filePath);
                    filePath = Path.Combine(backupDirectory, backupFileName);

                    //create the backup file
                    FileInfo fi = new FileInfo(filePath);

                    //ensure things are editable
                    if (fi.Exists && fi.IsReadOnly)
                    {
                        // FileMode.Create cannot overwrite a read-only file, so the flag is
                        // cleared first.
                        fi.IsReadOnly = false;
                    }

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Saving into memory first means a failed save leaves any earlier backup
                        // file untouched.
                        if (!saveableDoc.Save(ms))
                        {
                            continue;
                        }
                        using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                        {
                            ms.WriteTo(fs);
                        }
                    }
                }
            }
            catch
            {
                //do nothing
            }
            finally
            {
                // The timer restarts even after an exception, which the empty catch swallows, so a
                // failing document does not end later backups.
                _timer.Start();
            }
        }

        /// <summary>
        /// Called when any of the registered saveable items are successfully saved.
        /// </summary>
        private void OnRegisteredItemSaved(object sender, EventArgs e)
        {
            // Only a sender that is itself a document can be mapped to a backup path.
            ISaveableDocument sv = sender as ISaveableDocument;
            if (sv == null)
            {
                return;
            }

            String filePath = sv.FullPath;
            String backupFileName = "~Backup." + Path.GetFileName(filePath);
            filePath = Path.Combine(_backupDirectory, backupFileName);
            FileInfo fi = new FileInfo(filePath);

            if (fi.Exists)
            {
                File.Delete(filePath);
                if (Directory.GetFiles(_backupDirectory).Length == 0)
                {
                    try
                    {
                        Directory.Delete(_backupDirectory);
                    }
                    catch { }
                }
            }
        }
    }
} // LORVIVIO.Editor namespace
