/*
 * Checks that the cached loader keeps files apart even when nothing but their paths differs. Each
 * test run gets a fresh temp folder, and Dispose removes it with everything in it.
 */
using System;
using System.IO;
using LORVIVIO.TechArt;
using Xunit;

namespace LORVIVIO.Tests.TechArt
{
    /// <summary>
    /// Files loaded once per version and served from the cache after that.
    /// </summary>
    public class CachedFileLoaderTests : IDisposable
    {
        private readonly String _dir;

        public CachedFileLoaderTests()
        {
            // The GUID in "N" format (32 hex digits, no hyphens) gives every run its own folder
            // name, so runs never share files.
            _dir = Path.Combine(Path.GetTempPath(), "143-loader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void FilesWrittenTogetherWithTheSameSizeLoadTheirOwnContent()
        {
            String first = Path.Combine(_dir, "first.txt");
            String second = Path.Combine(_dir, "second.txt");
            DateTime written = new DateTime(2020, 1, 2, 3, 4, 5);
            File.WriteAllText(first, "alpha");
            File.WriteAllText(second, "omega");
            // Both contents are five characters long and both files get the same write time, so
            // only the path tells them apart. A cache keyed only on time and size would hand back
            // "alpha" for both files.
            File.SetLastWriteTime(first, written);
            File.SetLastWriteTime(second, written);

            CachedFileLoader<String> loader = new CachedFileLoader<String>(File.ReadAllText);

            Assert.Equal("alpha", loader.Load(first));
            Assert.Equal("omega", loader.Load(second));
        }
    }
}
