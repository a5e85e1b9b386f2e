/*
 * Tests FilePath and DirectoryPath over TestFileSystem, an IFileSystem that does only string work,
 * with its separator chosen per test. Relative paths resolve against a working directory, with
 * ".." and "." collapsed and a climb above the root rejected. Combine nests a relative path but
 * lets a rooted one replace the base. Other tests check bad constructor input and the extension
 * helpers.
 */
using System;
using LORVIVIO.Base.IO;
using Xunit;

namespace LORVIVIO.Tests.Base.IO
{
    /// <summary>
    /// FilePath and DirectoryPath over a Windows-style file system ('\\' separators, drive roots)
    /// and over one with '/' separators.
    /// </summary>
    public class FilePathTests
    {
        private sealed class TestFileSystem : IFileSystem
        {
            private readonly char _separator;
            public TestFileSystem(char separator) { _separator = separator; }
            public char DirectorySeparatorChar { get { return _separator; } }
            public bool IsReadOnly { get { return false; } }
            /// <summary>
            /// Both slash kinds become the chosen separator, which is why the mixed
            /// "..\\.\\data/a.txt" resolves.
            /// </summary>
            public String GetNormalizedPath(String path) { return path.Replace('/', _separator).Replace('\\', _separator); }
            /// <summary>
            /// Rooted means a leading '/' or a drive prefix such as "C:\". A bare "C:" has length
            /// 2, so it fails the length check.
            /// </summary>
            public bool IsPathRooted(String path) { return path.StartsWith("/") || (path.Length >= 3 && path[1] == ':' && path[2] == '\\'); }
            public bool StartsWithEnvironmentVariable(String path) { return path.StartsWith("%"); }
            /// <summary>
            /// A rooted path2 is returned as is. Otherwise trailing separators are trimmed from
            /// path1 before joining, so "C:\\work\\" with "a" gives "C:\\work\\a".
            /// </summary>
            public String Combine(String path1, String path2) { return IsPathRooted(path2) ? path2 : path1.TrimEnd(_separator) + _separator + path2; }
        }

        private static readonly IFileSystem FileSystem = new TestFileSystem('\\');

        [Fact]
        public void RelativePathsCollapseOntoTheWorkingDirectory()
        {
            DirectoryPath working = new DirectoryPath("C:\\work\\tools", FileSystem);

            // From C:\work\tools, ".." goes up to C:\work and "." stays there, then data\a.txt is
            // appended.
            Assert.Equal("C:\\work\\data\\a.txt", new FilePath("..\\.\\data/a.txt", working, FileSystem).AbsolutePath);
            // Two levels up reaches the drive root, giving C:\a.txt.
            Assert.Equal("C:\\a.txt", new FilePath("..\\..\\a.txt", working, FileSystem).AbsolutePath);
            // A third ".." would climb above C:\, so the constructor throws.
            Assert.Throws<ArgumentException>(() => new FilePath("..\\..\\..\\a.txt", working, FileSystem));
            // A bare drive "C:" used as the working directory still joins "tools" with exactly one
            // separator.
            Assert.Equal("C:\\tools", new DirectoryPath("tools", new DirectoryPath("C:", FileSystem), FileSystem).AbsolutePath);
        }

        [Fact]
        public void CombineNestsARelativePathBeneathTheDirectory()
        {
            IFileSystem fileSystem = new TestFileSystem('/');
            DirectoryPath data = new DirectoryPath("/data", fileSystem);

            Assert.Equal("/data/maps/a", data.Combine(new DirectoryPath("maps/a", fileSystem)).AbsolutePath);
            Assert.Equal("/data/maps/a.txt", data.Combine(new FilePath("maps/a.txt", fileSystem)).AbsolutePath);
            // A rooted argument replaces the base, so "/data" plays no part in the result.
            Assert.Equal("/other", data.Combine(new DirectoryPath("/other", fileSystem)).AbsolutePath);
        }

        [Fact]
        public void InvalidPathsAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => new FilePath(null, FileSystem));
            Assert.Throws<ArgumentException>(() => new FilePath("  ", FileSystem));
            // A file path ending in a separator is rejected.
            Assert.Throws<ArgumentException>(() => new FilePath("C:\\work\\", FileSystem));
            Assert.Throws<ArgumentNullException>(() => new FilePath("C:\\a.txt", null));
        }

        [Fact]
        public void ExtensionRules()
        {
            FilePath path = new FilePath("/data/a.tar.gz", new TestFileSystem('/'));

            // AppendExtension adds after the full ".tar.gz" and gives the same result with or
            // without a leading dot.
            Assert.Equal("/data/a.tar.gz.bak", path.AppendExtension("bak").AbsolutePath);
            Assert.Equal("/data/a.tar.gz.bak", path.AppendExtension(".bak").AbsolutePath);
            // ChangeExtension replaces only the last extension: "gz" becomes "zip" and ".tar"
            // stays.
            Assert.Equal("/data/a.tar.zip", path.ChangeExtension("zip").AbsolutePath);
            // GetBasename drops every extension, so "a.tar.gz" gives "a".
            Assert.Equal("a", path.GetBasename());
            Assert.Throws<ArgumentException>(() => path.AppendExtension(" "));
            Assert.Throws<ArgumentNullException>(() => path.ChangeExtension(null));
        }
    }
}
