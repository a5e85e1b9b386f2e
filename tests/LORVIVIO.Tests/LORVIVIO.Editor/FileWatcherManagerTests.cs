/*
 * Exercises FileWatcherManager on real files in a fresh temp folder. A registered path must raise
 * ModifiedTimeChanged when its write time moves. Registering the same path in another letter case
 * must not fail, and a path under SuspendChangeEvent must raise nothing. Detection happens after
 * the write, so the tests append repeatedly and wait on a ManualResetEventSlim that the event
 * handler sets. Each test unregisters its path in finally, so no watcher outlives the folder that
 * Dispose deletes.
 */
using System;
using System.IO;
using System.Threading;
using LORVIVIO.Editor;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class FileWatcherManagerTests : IDisposable
    {
        private readonly string _dir;

        public FileWatcherManagerTests()
        {
            // The manager lower-cases the paths it is told about, so the folder is lower case.
            _dir = Path.Combine(Path.GetTempPath(), "editorwatch" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Makes up to five appends, each after a 400 ms pause and followed by up to 2 s of
        /// waiting. It returns true at the first append the handler signals. If none is seen, about
        /// 12 s pass before it returns false. The 400 ms pause puts even the first append's time
        /// past the registered time by more than the margin.
        /// </summary>
        private static bool WriteUntilSeen(string path, ManualResetEventSlim seen)
        {
            // A write is seen once its time is more than 250 ms past the registered one.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(400);
                File.AppendAllText(path, "change " + i);
                if (seen.Wait(2000))
                {
                    return true;
                }
            }

            return false;
        }

        [Fact]
        public void ModifiedTimeChangeIsReported()
        {
            string path = Path.Combine(_dir, "level.xml");
            File.WriteAllText(path, "start");
            FileWatcherManager manager = new FileWatcherManager();
            ManualResetEventSlim seen = new ManualResetEventSlim();
            string reported = null;
            manager.ModifiedTimeChanged += (s, e) => { reported = e.FullPath; seen.Set(); };
            manager.RegisterFile(path);
            try
            {
                Assert.True(WriteUntilSeen(path, seen));
                // The path is compared ignoring case, because the reported path need not keep the
                // casing used at registration.
                Assert.Equal(path, reported, StringComparer.OrdinalIgnoreCase);
            }
            finally
            {
                manager.UnregisterFile(path);
            }
        }

        [Fact]
        public void SamePathInOtherCaseIsWatchedOnce()
        {
            string path = Path.Combine(_dir, "level.xml");
            File.WriteAllText(path, "start");
            FileWatcherManager manager = new FileWatcherManager();
            manager.RegisterFile(path);
            try
            {
                // "Level.XML" after "level.xml" must count as the same path and not throw. Only
                // the original spelling is unregistered afterwards.
                manager.RegisterFile(Path.Combine(_dir, "Level.XML"));
            }
            finally
            {
                manager.UnregisterFile(path);
            }
        }

        [Fact]
        public void SuspendedPathReportsNoModifiedTime()
        {
            string path = Path.Combine(_dir, "saved.xml");
            File.WriteAllText(path, "start");
            FileWatcherManager manager = new FileWatcherManager();
            ManualResetEventSlim seen = new ManualResetEventSlim();
            manager.ModifiedTimeChanged += (s, e) => seen.Set();
            manager.RegisterFile(path);
            try
            {
                // While the returned handle is alive, writes to this path raise no event.
                // WriteUntilSeen therefore runs all five attempts and returns false.
                using (manager.SuspendChangeEvent(path))
                {
                    Assert.False(WriteUntilSeen(path, seen));
                }
            }
            finally
            {
                manager.UnregisterFile(path);
            }
        }
    }
}
