using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Threading
{
    /// <summary>
    /// Multi reader, single writer lock using the Mutex/Semaphore classes as the underlying lock
    /// </summary>
    public class MultiReaderMutex : IDisposable
    {
        #region Constants

        /// <summary>
        /// Default polling time
        /// </summary>
        public const int DefaultPollingTime = 1500;

        /// <summary>
        /// Default timeout time, 900,000 milliseconds is 900 seconds, which is 15 minutes
        /// </summary>
        public const int DefaultTimeoutTime = 900000;

        /// <summary>
        /// Maximum concurrency count
        /// </summary>
        private const int MaxConcurrentReaders = 1000;

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Thread ID for the thread that created the lock.
        /// </summary>
        private int _acquirerThreadId;

        /// <summary>
        /// Given lock id name
        /// </summary>
        private string _id;

        /// <summary>
        /// Identifier for the actual mutex object
        /// </summary>
        private string _mutexID;

        /// <summary>
        /// The logging interface to log messages to.
        /// </summary>
        private ILog _log;

        /// <summary>
        /// Named mutex that serialises acquirers; it is held only while a reader takes its ticket
        /// or a writer drains the semaphore, then released.
        /// </summary>
        private Mutex _mutex;

        /// <summary>
        /// Named semaphore with MaxConcurrentReaders tickets; each reader holds one and a writer
        /// holds all that are left, so one writer excludes every reader.
        /// </summary>
        private Semaphore _semaphore;

        private LockType _type;

        private bool _hasAcquiredALock;

        /// <summary>
        /// When set, this thread already held one reader ticket, so the writer takes and later
        /// returns one ticket fewer (999 instead of 1000).
        /// </summary>
        private bool _hasUpgradedFromReading;

        #endregion Fields

        #region Private definitions

        /// <summary>
        /// Access type that has been requested
        /// </summary>
        private enum AccessType
        {
            /// <summary>
            /// The mutex doesn't exist.
            /// </summary>
            NotOpen = 0,

            /// <summary>
            /// Read-only access.
            /// </summary>
            ReadAccess = 1,

            /// <summary>
            /// Writer access.
            /// </summary>
            WriterAccess = 2,
        }

        #endregion // Private definitions

        #region Properties and Associated Member Data

        /// <summary>
        /// Dictionary of lock ids to allowed access
        /// </summary>
        private static ConcurrentDictionary<int, ConcurrentDictionary<string, AccessType>> threadGrantedAccesses = new ConcurrentDictionary<int, ConcurrentDictionary<string, AccessType>>();

        #endregion // Properties and Associated Member Data

        /// <summary>
        /// Kind of lock taken by the constructor and released by Dispose.
        /// </summary>
        public enum LockType
        {
            Reader = 0,
            Writer = 1,
        }

        private int _pollingTime = DefaultPollingTime;
        private int _timeoutTime = DefaultTimeoutTime;

        #region Constructor(s)

        public MultiReaderMutex(ILog log, string id, LockType lockType)
            : this(log, id, lockType, DefaultPollingTime, DefaultTimeoutTime)
        {
        }

        /// <summary>
        /// Blocks until the lock is held or throws TimeoutException once timeoutTime milliseconds
        /// pass; pollingTime is how often a waiting message is logged.
        /// </summary>
        public MultiReaderMutex(ILog log, string id, LockType lockType, int pollingTime, int timeoutTime)
        {
            _id = id;
            _acquirerThreadId = Thread.CurrentThread.ManagedThreadId;
            _log = log;
            _type = lockType;
            _pollingTime = pollingTime;
            _timeoutTime = timeoutTime;

            // Make sure IDs don't collide
            _mutexID = id + ".Mutex";
            string semaphoreID = id + ".Semaphore";
            // Processes that use the same id share the semaphore; the first one to open it creates
            // it with every ticket free.
            if (!Semaphore.TryOpenExisting(semaphoreID, out _semaphore))
            {
                _semaphore = new Semaphore(MaxConcurrentReaders, MaxConcurrentReaders, semaphoreID);
            }

            if (_type == LockType.Reader)
            {
                AcquireReadLock();
            }
            else
            {
                AcquireWriteLock();
            }
        }

        #endregion // Constructor(s)

        #region IDisposable Interface Methods

        /// <summary>
        /// Releases only what this instance acquired; an instance that returned early because the
        /// thread already held access releases nothing.
        /// </summary>
        public void Dispose()
        {
            if (_hasAcquiredALock)
            {
                if (_type == LockType.Reader)
                {
                    ReleaseReadLock();
                }
                else
                {
                    ReleaseWriteLock();
                }
            }
        }

        #endregion IDisposable Interface Methods

        #region Private Methods

        /// <summary>
        /// A thread that already holds a read or write lock on this id takes no second ticket, so
        /// nested locks on one thread do not use up tickets.
        /// </summary>
        private void AcquireReadLock()
        {
            // First check if we have access.
            AccessType checkAccess = this.GetCurrentAccessType(_acquirerThreadId, _id);
            if (checkAccess.HasFlag(AccessType.ReadAccess) ||
                checkAccess.HasFlag(AccessType.WriterAccess))
            {
                // Shortcut out if we're already holding a read or write lock.
                return;
            }

            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The mutex is created without initial ownership, so the WaitOne loop below is
                // what takes it.
                using (_mutex = new Mutex(false, _mutexID))
                {
                    while (!WaitForMutex())
                    {
                        _log.Message("Reader waiting for " + _id + " lock");
                        if (sw.ElapsedMilliseconds > _timeoutTime)
                        {
                            throw new TimeoutException("A reader thread/process has starved for too long waiting for " + _id + " lock.");
                        }
                    }
                    // The timeout is counted again from zero for the ticket wait, so the total
                    // wait can reach twice timeoutTime.
                    sw.Restart();

                    // grab a reader ticket
                    while (!_semaphore.WaitOne(_pollingTime))
                    {
                        _log.Message("Reader waiting for " + _id + " semaphore");
                        if (sw.ElapsedMilliseconds > _timeoutTime)
                        {
                            _mutex.ReleaseMutex();
                            throw new TimeoutException("A reader thread/process has starved for too long waiting for a reader ticket from " + _id + " .");
                        }
                    }
                    sw.Stop();
                    // The mutex is released right after the ticket is taken, so other readers can
                    // enter while this one holds its ticket.
                    _mutex.ReleaseMutex();

                    this.GrantThreadAccess(AccessType.ReadAccess);
                    _hasAcquiredALock = true;
                }
            }
            catch (AbandonedMutexException ex)
            {
                _log.ToolExceptionAsWarning(ex, "Abandoned {0} mutex, another process may have failed", _id);
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Waits one polling interval for the mutex; an abandoned mutex counts as acquired.
        /// </summary>
        private bool WaitForMutex()
        {
            try
            {
                return _mutex.WaitOne(_pollingTime);
            }
            catch (AbandonedMutexException ex)
            {
                _log.ToolExceptionAsWarning(ex, "Abandoned {0} mutex, another process may have failed", _id);
                return true;
            }
        }

        private void ReleaseReadLock()
        {
            _semaphore.Release();

            this.RevokeThreadAccess(AccessType.ReadAccess);
        }

        /// <summary>
        /// A read lock held by this thread can be upgraded: the ticket it already holds is counted,
        /// so the writer takes the remaining MaxConcurrentReaders - 1.
        /// </summary>
        private void AcquireWriteLock()
        {
            // First, see if the current lock is already a write lock.
            AccessType checkAccess = this.GetCurrentAccessType(_acquirerThreadId, _id);
            if (checkAccess.HasFlag(AccessType.WriterAccess))
            {
                return;
            }

            // Now, figure out if we currently have read access. This will determine how many tickets to take
            _hasUpgradedFromReading = checkAccess.HasFlag(AccessType.ReadAccess);
            int maxReservation = _hasUpgradedFromReading ? MaxConcurrentReaders - 1 : MaxConcurrentReaders;

            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The mutex is created without initial ownership, so the WaitOne loop below is
                // what takes it.
                using (_mutex = new Mutex(false, _mutexID))
                {
                    while (!WaitForMutex())
                    {
                        _log.Message("Writer waiting for " + _id + " lock");
                        if (sw.ElapsedMilliseconds > _timeoutTime)
                        {
                            throw new TimeoutException("A writer thread/process has starved for too long waiting for " + _id + " lock.");
                        }
                    }
                    sw.Restart();

                    // Wait for all the readers to quit
                    for (int i = 0; i < maxReservation; ++i)
                    {
                        while (!_semaphore.WaitOne(_pollingTime))
                        {
                            _log.Message(string.Format("Writer waiting for {0} reader number {1} to finish before locking", _id, maxReservation - i));
                            if (sw.ElapsedMilliseconds > _timeoutTime)
                            {
                                if (i > 0)
                                {
                                    _semaphore.Release(i);
                                }
                                _mutex.ReleaseMutex();
                                throw new TimeoutException("A writer thread/process has starved for too long waiting for a reader(s) ticket from " + _id + " .");
                            }
                        }
                    }
                    sw.Stop();
                    _mutex.ReleaseMutex();

                    this.GrantThreadAccess(AccessType.WriterAccess);
                    _hasAcquiredALock = true;
                }
            }
            catch (AbandonedMutexException ex)
            {
                _log.ToolExceptionAsWarning(ex, "Abandoned {0} mutex, another process may have failed", _id);
            }
        }

        /// <summary>
        /// Must return exactly the number of tickets AcquireWriteLock took, otherwise readers would
        /// lose tickets for good or the semaphore would overflow.
        /// </summary>
        private void ReleaseWriteLock()
        {
            int maxReservation = _hasUpgradedFromReading ? MaxConcurrentReaders - 1 : MaxConcurrentReaders;
            for (int i = 0; i < maxReservation; ++i)
            {
                _semaphore.Release();
            }

            this.RevokeThreadAccess(AccessType.WriterAccess);
        }

        /// <summary>
        /// Figures out if the current caller thread already has read or write access.
        /// </summary>
        private AccessType GetCurrentAccessType(int threadId, string mutexId)
        {
            ConcurrentDictionary<string, AccessType> mutexGrantedAccess;
            AccessType currentAccess;
            // The lookup is keyed by the thread that built this instance, not by the calling
            // thread, and the parameters are not used.
            if (threadGrantedAccesses.TryGetValue(_acquirerThreadId, out mutexGrantedAccess) &&
                mutexGrantedAccess.TryGetValue(_id, out currentAccess))
            {
                return currentAccess;
            }

            return AccessType.NotOpen;
        }

        /// <summary>
        /// Updates the granted access table, accumulating the new access type onto previous ones.
        /// </summary>
        private void GrantThreadAccess(AccessType accessType)
        {
            // Grants are recorded per managed thread id and lock id in a static table, so they are
            // visible only inside this process.
            var mutexGrantedAccess = threadGrantedAccesses.GetOrAdd(_acquirerThreadId, new ConcurrentDictionary<string, AccessType>());
            var currentAccess = mutexGrantedAccess.GetOrAdd(_id, AccessType.NotOpen);

            // Accumulate the new mode onto the previously held modes
            currentAccess = currentAccess | accessType;

            mutexGrantedAccess[_id] = currentAccess;
        }

        /// <summary>
        /// Revokes access for the given thread.
        /// </summary>
        private void RevokeThreadAccess(AccessType accessType)
        {
            ConcurrentDictionary<string, AccessType> mutexGrantedAccess;
            AccessType currentAccess;
            if (threadGrantedAccesses.TryGetValue(_acquirerThreadId, out mutexGrantedAccess) &&
                mutexGrantedAccess.TryGetValue(_id, out currentAccess))
            {
                // Revoke access to the specified mode.
                currentAccess &= (~accessType);
                mutexGrantedAccess[_id] = currentAccess;
            }
        }

        #endregion
    }
}
