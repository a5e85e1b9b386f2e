/*
 * Loads every file under a directory with the given extension into a CachedFileLoader on a
 * background task, while Load serves callers directly. The background loop waits on the event,
 * swaps out the pending path set, and loads each path while holding a lock on the cached loader,
 * the same lock Load takes. Dispose cancels the token and sets the event so a waiting loop wakes
 * and exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.TechArt
{
    public class ThreadedFileLoader<T> : IDisposable
    {
        private readonly CachedFileLoader<T> _cachedFileLoader;

        private ManualResetEvent _fileCachingWaitHandle;
        private HashSet<String> _filePathsNeedingCaching = new HashSet<String>();
        private Task _fileCachingTask;
        private readonly CancellationTokenSource _fileCachingTaskCancellationTokenSource;

        public void Dispose()
        {
            _fileCachingTaskCancellationTokenSource.Cancel();
            _fileCachingWaitHandle.Set();
        }

        public ThreadedFileLoader(String baseDirectoryPath, String fileExtension, CachedFileLoader<T> cachedFileLoader)
        {
            _cachedFileLoader = cachedFileLoader;
            _filePathsNeedingCaching.AddRange(Directory.GetFiles(baseDirectoryPath, $"*.{fileExtension}", SearchOption.AllDirectories));
            _fileCachingWaitHandle = new ManualResetEvent(false);
            // Set at once so the first pass of the loop runs without waiting.
            _fileCachingWaitHandle.Set();
            _fileCachingTaskCancellationTokenSource = new System.Threading.CancellationTokenSource();
            CancellationToken fileCachingTaskCancelToken = _fileCachingTaskCancellationTokenSource.Token;
            _fileCachingTask = Task.Run(() =>
            {
                while (!fileCachingTaskCancelToken.IsCancellationRequested)
                {
                    _fileCachingWaitHandle.WaitOne();
                    // Reset after waking so the next pass blocks until the event is set again.
                    _fileCachingWaitHandle.Reset();

                    // The current set is taken and replaced with an empty one, so each collected
                    // path is loaded once per pass.
                    HashSet<String> temporaryFilePaths = _filePathsNeedingCaching;
                    lock (_filePathsNeedingCaching)
                        _filePathsNeedingCaching = new HashSet<String>();

                    foreach (String filePath in temporaryFilePaths)
                    {
                        if (fileCachingTaskCancelToken.IsCancellationRequested)
                            break;
                        // The lock keeps background loads and Load calls from touching the cache's
                        // dictionary at the same time.
                        lock (_cachedFileLoader)
                            _cachedFileLoader.Load(filePath);
                    }
                }
            });
        }

        public T Load(String filePath)
        {
            lock (_cachedFileLoader)
            {
                // Returns the cached value if the background task already loaded this file
                // version; otherwise the load runs on the calling thread.
                return _cachedFileLoader.Load(filePath);
            }
        }
    }
} // LORVIVIO.TechArt namespace
